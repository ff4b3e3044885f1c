/*
 * Builds an account statement as a DataTable: one opening-balance row, the entries of one account
 * for a period, and a closing row, with the running balance written onto every entry. GetDataTable
 * calls ListFillData, which stores the database and sets up a one-element query descriptor;
 * ListRefresh then uses that state. ListRefresh gets the balance for the day before the period
 * from Balances and builds the WHERE clause for the account, or for the accounts under its
 * parents, through ConstrucesEntriesWHERE. It then reads the view and recomputes all balances in
 * date order. Failures are queued on the DataBase object as errors and produce an empty result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace OA_BusinessObject
{
    /// <summary>
    /// Exposed to COM. Keeps per-instance state between calls: the database, the query descriptor,
    /// the data adapters, and AccountType and AccountCategory from the last refresh. One instance
    /// should therefore not serve two statements at once.
    /// </summary>
    [global::System.Runtime.InteropServices.ComVisible(true)]
    public class AccountStatement
    {
        /// <summary>
        /// Shared helper for value conversion, SQL date formatting, reading views and row
        /// synchronisation. All reads in this class go through it.
        /// </summary>
        private GalmeBex.DORVOTRO_Tools MyDORVOTRO_Tools = new GalmeBex.DORVOTRO_Tools();
        /// <summary>
        /// Replaced by the caller's database on each ListFillData call. ListRefresh and the move
        /// methods use whatever database was stored last.
        /// </summary>
        private DataBase ActiveDatabase = new DataBase();
        /// <summary>
        /// Used only to read the opening balance and account attributes (Type, Category, ParentIDs)
        /// for the statement's account.
        /// </summary>
        private Balances MyBalances = new Balances();
        private Tools MyTools = new Tools();

        public string ViewName = "ViewOA_AccountStatement";
        public string TableName = "OA_Entries";
        public string IDFieldName = "OA_EntriesID";
        /// <summary>
        /// Set from the balance row's Type on each refresh and reset to 0 first. Decides whether
        /// running balances are kept as debit minus credit (Active) or credit minus debit (any
        /// other value).
        /// </summary>
        public int AccountType = 0;
        /// <summary>
        /// Not reset at the start of a refresh. If the balance row is missing or its Category
        /// cannot be converted, the value from an earlier call stays in effect. Only the Item
        /// category adds stock tracking.
        /// </summary>
        public AccountCategoryENUM AccountCategory = AccountCategoryENUM.Financial;
        /// <summary>
        /// One-element array of read descriptors handed to ReadDataFromDatabase. It is allocated by
        /// ListFillData, so ListRefresh needs a prior ListFillData call on the same instance.
        /// </summary>
        private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        /// <summary>
        /// Receives the table produced by ReadDataFromDatabase. Element 0 becomes the statement
        /// table.
        /// </summary>
        private DataTable[] WorkingDataTableForList;
        /// <summary>
        /// Passed by ref to each read, so the adapter created for one refresh can be reused by the
        /// next.
        /// </summary>
        private SqlDataAdapter DBSqlDataAdapter;
        private SqlCeDataAdapter DBCeSqlCeDataAdapter;
        /// <summary>
        /// Copied into the descriptor as its record limit. Nothing in this class changes it from 0.
        /// </summary>
        private int SELECT_TOP_RecordsCount = 0;

        /// <summary>
        /// Holds the table last built by GetDataTable. It is passed by ref, so it ends up pointing
        /// at the sorted copy that ListRefresh creates.
        /// </summary>
        private DataTable ListDataTable = new DataTable();

        /// <summary>
        /// Convenience entry point that starts a fresh table and returns it even when the refresh
        /// fails. In that case it is the empty 1=2 result or a table with no rows, so callers
        /// cannot tell failure from an empty statement by the table alone.
        /// </summary>
        public DataTable GetDataTable(DataBase pActiveDataBase, DPCC pDPCC, string Account = "", int pExcludeOA_TransactionsID = 0, bool IncludeBalanceDateTransactions = false)
        {
            ListDataTable = new DataTable();
            ListFillData(pActiveDataBase, ref ListDataTable, pDPCC.Structure, Account, pExcludeOA_TransactionsID, IncludeBalanceDateTransactions);
            return ListDataTable;
        }

        /// <summary>
        /// Resets the read descriptor for the statement view with no filter or order, then
        /// delegates all work to ListRefresh. It returns ListRefresh's result.
        /// </summary>
        public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, GalmeBex.DPCCstruct pDPCCstruct, string Account = "", int pExcludeOA_TransactionsID = 0, bool IncludeBalanceDateTransactions = false)
        {
            ActiveDatabase = pActiveDataBase;
            MySaveDataToDatabaseForList = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableForList = new DataTable[1];
            MySaveDataToDatabaseForList[0].TableName = this.ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = this.IDFieldName;
            MySaveDataToDatabaseForList[0].ORDERBY_String = "";
            MySaveDataToDatabaseForList[0].WHERE_String = "";
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = this.SELECT_TOP_RecordsCount;
            return ListRefresh(ref ListDataTable, Account, pDPCCstruct, pExcludeOA_TransactionsID, IncludeBalanceDateTransactions);
        }

        /// <summary>
        /// Returns false only when the opening balance cannot be read or the entries query fails.
        /// In every other case it returns true, including when the account is empty or access
        /// checks blank the result. After a successful read, each row has SortType 0 for the start
        /// row, 1 for entries and 2 for the final row.
        /// </summary>
        public bool ListRefresh(ref DataTable ListDataTable, string Account, GalmeBex.DPCCstruct pDPCCstruct, int pExcludeOA_TransactionsID = 0, bool IncludeBalanceDateTransactions = false)
        {
            //=== 0-Вх.салдо
            //=== 1-Всички приходи и разходи
            //=== 2-Кр.салдо
            int i;
            DataTable Dataset_Balance = new DataTable();
            double NewDebitBalanceAmount = 0, NewDebitBalanceEquivalent = 0, NewDebitBalanceEquivalent2 = 0, TemporaryDebitBalanceAmount = 0, TemporaryDebitBalanceEquivalent = 0, TemporaryDebitBalanceEquivalent2 = 0;
            double NewCreditBalanceAmount = 0, NewCreditBalanceEquivalent = 0, NewCreditBalanceEquivalent2 = 0;
            double TemporaryStockBalance = 0, NewStockBalance = 0;
            DataRow MyNewDataRow;
            string TempStr;
            double Amount = 0;
            double AmountEquivalent = 0;
            double AmountEquivalentBy2 = 0;
            double Stock = 0;

            // The struct is copied, so changing the copy leaves the caller's period untouched. The
            // copy asks Balances for a single-date balance on the day before the period start. For
            // a period starting on the 1st, that is the balance at the end of the previous day,
            // which the statement's entries continue from. ShowZeroResults is set so that a zero
            // balance still yields a row.
            GalmeBex.DPCCstruct TempDPCCstruct = pDPCCstruct;
            TempDPCCstruct.Date = TempDPCCstruct.DiapazonStartDate.AddDays(-1);
            TempDPCCstruct.ShowDiapazon=false;
            TempDPCCstruct.ShowDate = true;
            TempDPCCstruct.ShowZeroResults = true;

            //====Зареждам т.н. "Първоначално салдо"
            if (MyDORVOTRO_Tools.GetStringValue(Account) != "")
            {
                // The account code is put into the Balances filter with single quotes doubled.
                // Without an account, no balance is read and Dataset_Balance stays empty.
                if (!MyBalances.ListFillData(ActiveDatabase, ref Dataset_Balance, TempDPCCstruct, 0, "WHERE [ViewBalances].[Account]=N'" + Account.Replace("'", "''") + "'"))
                {
                    return false;
                }
            }

            this.AccountType = 0;
            if (MyDORVOTRO_Tools.GetStringValue(Account) == "")
            {
                // With no account, the always-false condition 1=2 still runs the query. The caller
                // gets a table with the view's columns and no rows.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }
            else
            {

                //========Заредиата sum от Balance е за да се настрои AccountType и AccountCategory
                if (Dataset_Balance.Rows.Count > 0)
                {
                    try
                    {
                        // Category is read through its string form. A value that fails to convert
                        // is swallowed by the empty catch and leaves AccountCategory as it was.
                        this.AccountCategory = (AccountCategoryENUM)MyDORVOTRO_Tools.GetIntValue(Dataset_Balance.Rows[0]["Category"].ToString());


                    }
                    catch
                    {
                    }
                }

                // The default filter matches the account code directly. It is passed into
                // ConstrucesEntriesWHERE later, which strips the leading WHERE and ANDs it to the
                // period conditions.
                TempStr = "WHERE [ViewOA_AccountStatement].[Account]=N'" + Account.Replace("'", "''") + "'";
                // When the balance row lists ParentIDs, the statement instead covers every account
                // whose ParentID is in that list. The list text is inserted into the SQL as it is.
                // Compact edition databases skip this subquery form and use the join built further
                // down.
                if (Dataset_Balance.Rows.Count > 0 && Dataset_Balance.Rows[0]["ParentIDs"].ToString().Trim() != "" && !ActiveDatabase.isDBCompactEdition)
                {
                    TempStr = "WHERE [ViewOA_AccountStatement].[OA_AccountsID] IN (SELECT [OA_AccountsID] FROM [OA_Accounts] WHERE [ParentID] IN(" + Dataset_Balance.Rows[0]["ParentIDs"].ToString() + "))";
                }

                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                // If the view is not readable, the result is forced empty without queuing an error
                // here.
                if (!ActiveDatabase.IsTableReadable(this.TableName, this.ViewName))
                {
                    MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                }
                else
                {
                    Tools StartDateTools = new Tools();
                    // A period that begins before the database start date, as judged by
                    // CheckStartDate, queues error 51123 with both dates in the message and forces
                    // an empty result. Execution still goes on to the read, so the method can
                    // return true with no rows.
                    if (!StartDateTools.CheckStartDate(ActiveDatabase, pDPCCstruct.DiapazonStartDate))
                    {
                        ActiveDatabase.ErrorAdd(51123, "", "<T>Period start date</T> <d>" + pDPCCstruct.DiapazonStartDate + "</d>\n<T>Start date</T> <d>" + StartDateTools.GetStartDate(ActiveDatabase) + "</d>", MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
                        MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                    }
                    else
                    {
                        // Both strings are cleared so that a descriptor reused from an earlier
                        // refresh does not carry an old custom SELECT or WHERE into this read.
                        MySaveDataToDatabaseForList[0].SQL_SELECT_String = "";
                        MySaveDataToDatabaseForList[0].WHERE_String = "";
                        // Compact edition with parent accounts: the view's own SQL text from
                        // GetViewDescription is wrapped as subquery E1 with the period filter and
                        // permission clause applied. It is then joined to E2, the list of child
                        // account IDs. TempStr is emptied first because the join does the account
                        // restriction.
                        if (ActiveDatabase.isDBCompactEdition && Dataset_Balance.Rows.Count != 0 && Dataset_Balance.Rows[0]["ParentIDs"].ToString().Trim() != "")
                        {
                            TempStr = "";
                            MySaveDataToDatabaseForList[0].SQL_SELECT_String = "SELECT * FROM (" + MyDORVOTRO_Tools.GetViewDescription(this.ViewName, 0, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout) + ConstrucesEntriesWHERE(pDPCCstruct, TempStr, pExcludeOA_TransactionsID, IncludeBalanceDateTransactions) + ActiveDatabase.GetViewPermission(this.ViewName, MySaveDataToDatabaseForList[0].WHERE_String) + ") AS [E1]  JOIN (SELECT [OA_AccountsID] AS [OA_AccountsID2] FROM [OA_Accounts] WHERE [ParentID] IN(" + Dataset_Balance.Rows[0]["ParentIDs"].ToString() + ")) AS [E2] ON [E1].[OA_AccountsID]=[E2].[OA_AccountsID2]";
                        }

                        // A non-empty SQL_SELECT_String means the compact edition join above is in
                        // use. Otherwise the filter goes into WHERE_String: first the period and
                        // account conditions, then passed through GetViewPermission for the view,
                        // whose return value becomes the final WHERE.
                        if (MySaveDataToDatabaseForList[0].SQL_SELECT_String == "")
                        {
                            MySaveDataToDatabaseForList[0].WHERE_String = ConstrucesEntriesWHERE(pDPCCstruct, TempStr, pExcludeOA_TransactionsID, IncludeBalanceDateTransactions);
                            MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(this.ViewName, MySaveDataToDatabaseForList[0].WHERE_String);
                        }
                    }
                }
            }

            // Reads with the compact edition connection and transaction and the server connection
            // and transaction. Both adapters are passed by ref. On failure the helper's error
            // number, description and command are queued on the database object.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);

                // After a failed read, a second 1=2 read is tried so that the caller can still
                // receive an empty table with the view's schema. The method returns false whether
                // or not this second read succeeds.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                if (MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
                {
                    ListDataTable = WorkingDataTableForList[0];
                }
                return false;
            }

            // Every balance column is zeroed and SortType set to 1 before any computation. Later
            // passes write only the debit or the credit side of each balance, so the other side
            // must already be 0 rather than a value from the view.
            ListDataTable = WorkingDataTableForList[0];
            for (i = 0; i < ListDataTable.Rows.Count; i++)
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

            // The opening row copies the balance figures from Balances into the statement's
            // balance columns and is labelled Start. SortType 0 makes it sort ahead of every
            // entry. It is flagged as not main, not delayed and not documentally confirmed.
            if (Dataset_Balance.Rows.Count > 0)
            {
                // AccountType is only taken from the balance row. Without one it stays 0 from the
                // reset above.
                AccountType = MyDORVOTRO_Tools.GetIntValue(Dataset_Balance.Rows[0]["Type"].ToString());
                MyNewDataRow = ListDataTable.NewRow();
                MyNewDataRow["Debit balance"] = Dataset_Balance.Rows[0]["Debit balance"];
                MyNewDataRow["Credit balance"] = Dataset_Balance.Rows[0]["Credit balance"];
                MyNewDataRow["Debit equivalent balance"] = Dataset_Balance.Rows[0]["Debit equivalent"];
                MyNewDataRow["Credit equivalent balance"] = Dataset_Balance.Rows[0]["Credit equivalent"];
                MyNewDataRow["Debit equivalent2 balance"] = Dataset_Balance.Rows[0]["Debit equivalent2"];
                MyNewDataRow["Credit equivalent2 balance"] = Dataset_Balance.Rows[0]["Credit equivalent2"];
                MyNewDataRow["Stock balance"] = Dataset_Balance.Rows[0]["Stock balance"];
                MyNewDataRow["Correspondent account"] = "Start";
                MyNewDataRow["SortType"] = 0;
                MyNewDataRow["Main entry"] = false;
                MyNewDataRow["Delay"] = false;
                MyNewDataRow["Documental confirm"] = false;
                ListDataTable.Rows.Add(MyNewDataRow);
            }

            // Balances are recomputed row by row from the opening figures instead of being taken
            // from the view. Each difference is rounded to 8 decimals before it is summed, to keep
            // the accumulated rounding drift down.
            if (!string.IsNullOrEmpty(Account) && ListDataTable.Rows.Count>0)
            {
                //====Преизчислявам баланса постоянно, за да избегна грешките от закръгления
                double NewAmount = 0;
                double NewEquivalent = 0;
                double NewEquivalent2 = 0;
                double NewStock = 0;

                DataView tmpDataView = ListDataTable.DefaultView;
                // Sorting by SortType, then transaction date, then transaction ID gives a
                // chronological order with the Start row first. ToTable makes a new table, so the
                // ref parameter is switched to the sorted copy and the original table is dropped.
                tmpDataView.Sort = "SortType,[Transaction date],[OA_TransactionsID]";
                ListDataTable = tmpDataView.ToTable();

                // Active accounts carry a signed balance as debit minus credit. A positive value
                // goes to the debit balance column. Zero or a negative value goes to the credit
                // balance column as a positive number.
                if (this.AccountType == (int)AccountTypeENUM.Active)
                {
                    // Row 0 is the Start row when one was added, so it seeds the running totals
                    // and the loop below starts at 1. For example, a Start row with Debit balance
                    // 100 and Credit balance 0 gives NewDebitBalanceAmount = 100.
                    NewDebitBalanceAmount = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(ListDataTable.Rows[0]["Debit balance"].ToString()) - MyDORVOTRO_Tools.GetDoubleValue(ListDataTable.Rows[0]["Credit balance"].ToString()), 8);
                    NewDebitBalanceEquivalent = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(ListDataTable.Rows[0]["Debit equivalent balance"].ToString()) - MyDORVOTRO_Tools.GetDoubleValue(ListDataTable.Rows[0]["Credit equivalent balance"].ToString()), 8);
                    NewDebitBalanceEquivalent2 = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(ListDataTable.Rows[0]["Debit equivalent2 balance"].ToString()) - MyDORVOTRO_Tools.GetDoubleValue(ListDataTable.Rows[0]["Credit equivalent2 balance"].ToString()), 8);
                    if (this.AccountCategory == AccountCategoryENUM.Item)
                    {
                        // For Item accounts, the opening stock quantity also comes from the Start
                        // row. Other categories keep stock at 0.
                        NewStockBalance = MyDORVOTRO_Tools.GetDoubleValue(ListDataTable.Rows[0]["Stock balance"].ToString());
                    }
                    for (i = 1; i < ListDataTable.Rows.Count; i++)
                    {
                        DataRow MyDataRow = ListDataTable.Rows[i];
                        // The row's own movement as debit minus credit for the amount, both
                        // equivalents and stock. These are computed even for delayed rows, because
                        // unit cost below uses them.
                        TemporaryDebitBalanceAmount = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(MyDataRow["Debit amount"].ToString()) - MyDORVOTRO_Tools.GetDoubleValue(MyDataRow["Credit amount"].ToString()), 8);
                        TemporaryDebitBalanceEquivalent = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(MyDataRow["Debit equivalent"].ToString()) - MyDORVOTRO_Tools.GetDoubleValue(MyDataRow["Credit equivalent"].ToString()), 8);
                        TemporaryDebitBalanceEquivalent2 = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(MyDataRow["Debit equivalent2"].ToString()) - MyDORVOTRO_Tools.GetDoubleValue(MyDataRow["Credit equivalent2"].ToString()), 8);
                        TemporaryStockBalance = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(MyDataRow["Debit stock"].ToString()) - MyDORVOTRO_Tools.GetDoubleValue(MyDataRow["Credit stock"].ToString()), 8);
                        // The Delay column is compared as text to True. Delayed entries do not
                        // change the running balance, but they still show the balance reached so
                        // far.
                        if (MyDataRow["Delay"].ToString() != "True")
                        {
                            NewDebitBalanceAmount = NewDebitBalanceAmount + TemporaryDebitBalanceAmount;
                            NewDebitBalanceEquivalent = NewDebitBalanceEquivalent + TemporaryDebitBalanceEquivalent;
                            NewDebitBalanceEquivalent2 = NewDebitBalanceEquivalent2 + TemporaryDebitBalanceEquivalent2;
                            if (this.AccountCategory == AccountCategoryENUM.Item)
                            {
                                NewStockBalance = NewStockBalance + TemporaryStockBalance;
                            }
                        }

                        // Continuing the example, an entry with Debit amount 0 and Credit amount
                        // 150 gives a movement of -150 and a balance of -50. The row then shows
                        // Credit balance 50 and keeps Debit balance at 0 from the reset.
                        if (NewDebitBalanceAmount > 0)
                        {
                            MyDataRow["Debit balance"] = NewDebitBalanceAmount;
                        }
                        else
                        {
                            MyDataRow["Credit balance"] = -NewDebitBalanceAmount;
                        }
                        if (NewDebitBalanceEquivalent > 0)
                        {
                            MyDataRow["Debit equivalent balance"] = NewDebitBalanceEquivalent;
                        }
                        else
                        {
                            MyDataRow["Credit equivalent balance"] = -NewDebitBalanceEquivalent;
                        }
                        if (NewDebitBalanceEquivalent2 > 0)
                        {
                            MyDataRow["Debit equivalent2 balance"] = NewDebitBalanceEquivalent2;
                        }
                        else
                        {
                            MyDataRow["Credit equivalent2 balance"] = -NewDebitBalanceEquivalent2;
                        }
                        if (this.AccountCategory == AccountCategoryENUM.Item)
                        {
                            MyDataRow["Stock balance"] = NewStockBalance;
                        }

                        // Unit cost is this row's own amount movement divided by its own stock
                        // movement, and 0 when the stock movement is 0 to avoid dividing by zero.
                        // For example, Debit amount 200 with Debit stock 4 gives a unit cost of
                        // 50, and equally for the two equivalents.
                        if (TemporaryStockBalance == 0)
                        {
                            MyDataRow["Unit cost"] = 0;
                            MyDataRow["Unit cost by equivalent"] = 0;
                            MyDataRow["Unit cost by equivalent2"] = 0;
                        }
                        else
                        {
                            MyDataRow["Unit cost"] = (TemporaryDebitBalanceAmount / TemporaryStockBalance);
                            MyDataRow["Unit cost by equivalent"] = (TemporaryDebitBalanceEquivalent / TemporaryStockBalance);
                            MyDataRow["Unit cost by equivalent2"] = (TemporaryDebitBalanceEquivalent2 / TemporaryStockBalance);
                        }
                        // Separate totals of debit and credit turnover for all non-delayed
                        // entries. They are written to the Final row next to the closing balance.
                        if (MyDataRow["Delay"].ToString() != "True")
                        {
                            NewAmount = NewAmount + Math.Round(MyDORVOTRO_Tools.GetDoubleValue(MyDataRow["Debit amount"].ToString()), 8);
                            NewEquivalent = NewEquivalent + Math.Round(MyDORVOTRO_Tools.GetDoubleValue(MyDataRow["Debit equivalent"].ToString()), 8);
                            NewEquivalent2 = NewEquivalent2 + Math.Round(MyDORVOTRO_Tools.GetDoubleValue(MyDataRow["Debit equivalent2"].ToString()), 8);
                            NewStock = NewStock + Math.Round(MyDORVOTRO_Tools.GetDoubleValue(MyDataRow["Debit stock"].ToString()), 8);
                            Amount = Amount + Math.Round(MyDORVOTRO_Tools.GetDoubleValue(MyDataRow["Credit amount"].ToString()), 8);
                            AmountEquivalent = AmountEquivalent + Math.Round(MyDORVOTRO_Tools.GetDoubleValue(MyDataRow["Credit equivalent"].ToString()), 8);
                            AmountEquivalentBy2 = AmountEquivalentBy2 + Math.Round(MyDORVOTRO_Tools.GetDoubleValue(MyDataRow["Credit equivalent2"].ToString()), 8);
                            Stock = Stock + Math.Round(MyDORVOTRO_Tools.GetDoubleValue(MyDataRow["Credit stock"].ToString()), 8);
                        }
                    }

                    // The Final row gets the closing balance with the same sign rule as the
                    // entries. Stock balance holds the closing quantity, which stays 0 unless the
                    // account is an Item account.
                    MyNewDataRow = ListDataTable.NewRow();
                    if (NewDebitBalanceAmount > 0)
                    {
                        MyNewDataRow["Debit balance"] = NewDebitBalanceAmount;
                    }
                    else
                    {
                        MyNewDataRow["Credit balance"] = -NewDebitBalanceAmount;
                    }
                    if (NewDebitBalanceEquivalent > 0)
                    {
                        MyNewDataRow["Debit equivalent balance"] = NewDebitBalanceEquivalent;
                    }
                    else
                    {
                        MyNewDataRow["Credit equivalent balance"] = -NewDebitBalanceEquivalent;
                    }
                    if (NewDebitBalanceEquivalent2 > 0)
                    {
                        MyNewDataRow["Debit equivalent2 balance"] = NewDebitBalanceEquivalent2;
                    }
                    else
                    {
                        MyNewDataRow["Credit equivalent2 balance"] = -NewDebitBalanceEquivalent2;
                    }
                    MyNewDataRow["Stock balance"] = NewStockBalance;
                    MyNewDataRow["Debit amount"] = NewAmount;
                    MyNewDataRow["Debit equivalent"] = NewEquivalent;
                    MyNewDataRow["Debit equivalent2"] = NewEquivalent2;
                    MyNewDataRow["Debit stock"] = NewStock;
                    MyNewDataRow["Credit amount"] = Amount;
                    MyNewDataRow["Credit equivalent"] = AmountEquivalent;
                    MyNewDataRow["Credit equivalent2"] = AmountEquivalentBy2;
                    MyNewDataRow["Credit stock"] = Stock;
                }
                else
                {
                    // Accounts that are not Active carry credit minus debit. A positive value goes
                    // to the credit balance column and anything else goes to the debit balance
                    // column. This branch tracks no stock balance and writes no unit cost.
                    NewCreditBalanceAmount = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(ListDataTable.Rows[0]["Credit balance"].ToString()) - MyDORVOTRO_Tools.GetDoubleValue(ListDataTable.Rows[0]["Debit balance"].ToString()), 8);
                    NewCreditBalanceEquivalent = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(ListDataTable.Rows[0]["Credit equivalent balance"].ToString()) - MyDORVOTRO_Tools.GetDoubleValue(ListDataTable.Rows[0]["Debit equivalent balance"].ToString()), 8);
                    NewCreditBalanceEquivalent2 = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(ListDataTable.Rows[0]["Credit equivalent2 balance"].ToString()) - MyDORVOTRO_Tools.GetDoubleValue(ListDataTable.Rows[0]["Debit equivalent2 balance"].ToString()), 8);
                    for (i = 1; i < ListDataTable.Rows.Count; i++)
                    {
                        DataRow MyDataRow = ListDataTable.Rows[i];
                        if (MyDataRow["Delay"].ToString() != "True")
                        {
                            // As in the active branch, only non-delayed entries move the balance.
                            // For example, an opening credit of 80 followed by an entry with Debit
                            // amount 100 gives -20, shown as Debit balance 20.
                            NewCreditBalanceAmount = NewCreditBalanceAmount + Math.Round(MyDORVOTRO_Tools.GetDoubleValue(MyDataRow["Credit amount"].ToString()) - MyDORVOTRO_Tools.GetDoubleValue(MyDataRow["Debit amount"].ToString()), 8);
                            NewCreditBalanceEquivalent = NewCreditBalanceEquivalent + Math.Round(MyDORVOTRO_Tools.GetDoubleValue(MyDataRow["Credit equivalent"].ToString()) - MyDORVOTRO_Tools.GetDoubleValue(MyDataRow["Debit equivalent"].ToString()), 8);
                            NewCreditBalanceEquivalent2 = NewCreditBalanceEquivalent2 + Math.Round(MyDORVOTRO_Tools.GetDoubleValue(MyDataRow["Credit equivalent2"].ToString()) - MyDORVOTRO_Tools.GetDoubleValue(MyDataRow["Debit equivalent2"].ToString()), 8);
                        }
                        if (NewCreditBalanceAmount > 0)
                        {
                            MyDataRow["Credit balance"] = NewCreditBalanceAmount;
                        }
                        else
                        {
                            MyDataRow["Debit balance"] = -NewCreditBalanceAmount;
                        }
                        if (NewCreditBalanceEquivalent > 0)
                        {
                            MyDataRow["Credit equivalent balance"] = NewCreditBalanceEquivalent;
                        }
                        else
                        {
                            MyDataRow["Debit equivalent balance"] = -NewCreditBalanceEquivalent;
                        }
                        if (NewCreditBalanceEquivalent2 > 0)
                        {
                            MyDataRow["Credit equivalent2 balance"] = NewCreditBalanceEquivalent2;
                        }
                        else
                        {
                            MyDataRow["Debit equivalent2 balance"] = -NewCreditBalanceEquivalent2;
                        }
                        // Turnover totals use the same debit and credit columns as the active
                        // branch, so the Final row reports turnover the same way for both account
                        // types.
                        if (MyDataRow["Delay"].ToString() != "True")
                        {
                            NewAmount = NewAmount + Math.Round(MyDORVOTRO_Tools.GetDoubleValue(MyDataRow["Debit amount"].ToString()), 8);
                            NewEquivalent = NewEquivalent + Math.Round(MyDORVOTRO_Tools.GetDoubleValue(MyDataRow["Debit equivalent"].ToString()), 8);
                            NewEquivalent2 = NewEquivalent2 + Math.Round(MyDORVOTRO_Tools.GetDoubleValue(MyDataRow["Debit equivalent2"].ToString()), 8);
                            NewStock = NewStock + Math.Round(MyDORVOTRO_Tools.GetDoubleValue(MyDataRow["Debit stock"].ToString()), 8);
                            Amount = Amount + Math.Round(MyDORVOTRO_Tools.GetDoubleValue(MyDataRow["Credit amount"].ToString()), 8);
                            AmountEquivalent = AmountEquivalent + Math.Round(MyDORVOTRO_Tools.GetDoubleValue(MyDataRow["Credit equivalent"].ToString()), 8);
                            AmountEquivalentBy2 = AmountEquivalentBy2 + Math.Round(MyDORVOTRO_Tools.GetDoubleValue(MyDataRow["Credit equivalent2"].ToString()), 8);
                            Stock = Stock + Math.Round(MyDORVOTRO_Tools.GetDoubleValue(MyDataRow["Credit stock"].ToString()), 8);
                        }
                    }

                    // Here the Final row has no Stock balance assignment, so it keeps the column's
                    // default for a new row.
                    MyNewDataRow = ListDataTable.NewRow();
                    if (NewCreditBalanceAmount > 0)
                    {
                        MyNewDataRow["Credit balance"] = NewCreditBalanceAmount;
                    }
                    else
                    {
                        MyNewDataRow["Debit balance"] = -NewCreditBalanceAmount;
                    }
                    if (NewCreditBalanceEquivalent > 0)
                    {
                        MyNewDataRow["Credit equivalent balance"] = NewCreditBalanceEquivalent;
                    }
                    else
                    {
                        MyNewDataRow["Debit equivalent balance"] = -NewCreditBalanceEquivalent;
                    }
                    if (NewCreditBalanceEquivalent2 > 0)
                    {
                        MyNewDataRow["Credit equivalent2 balance"] = NewCreditBalanceEquivalent2;
                    }
                    else
                    {
                        MyNewDataRow["Debit equivalent2 balance"] = -NewCreditBalanceEquivalent2;
                    }
                    MyNewDataRow["Debit amount"] = NewAmount;
                    MyNewDataRow["Debit equivalent"] = NewEquivalent;
                    MyNewDataRow["Debit equivalent2"] = NewEquivalent2;
                    MyNewDataRow["Debit stock"] = NewStock;
                    MyNewDataRow["Credit amount"] = Amount;
                    MyNewDataRow["Credit equivalent"] = AmountEquivalent;
                    MyNewDataRow["Credit equivalent2"] = AmountEquivalentBy2;
                    MyNewDataRow["Credit stock"] = Stock;
                }

                // Shared labelling for the Final row. SortType 2 keeps it last if the table is
                // sorted again by the same key.
                MyNewDataRow["Main entry"] = false;
                MyNewDataRow["Correspondent account"] = "Final";
                MyNewDataRow["Delay"] = false;
                MyNewDataRow["Documental confirm"] = false;
                MyNewDataRow["SortType"] = 2;
                ListDataTable.Rows.Add(MyNewDataRow);
            }
            return true;
        }

        /// <summary>
        /// Refreshes one row of the given table from the named view by ID. It uses the connections
        /// and transactions of the database passed in rather than the stored one, and passes this
        /// class's IDFieldName to SynchronizeDataTableOneRecord.
        /// </summary>
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, this.IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }



        /// <summary>
        /// Builds the WHERE clause for the entries: a date range, optional currency, cost centre
        /// and cost unit filters, then any extra condition ANDed on. When ShowDiapazon is false,
        /// CurretWHERE is returned unchanged and no date filter applies. Dates go through
        /// SQLDateTime with the compact edition flag, so the literal suits the database in use.
        /// </summary>
        private string ConstrucesEntriesWHERE(GalmeBex.DPCCstruct pDPCCstruct, string CurretWHERE = "", int pExcludeOA_TransactionsID = 0, bool IncludeBalanceDateTransactions = false)
        {
            string Result = "";

            if (pDPCCstruct.ShowDiapazon)
            {
                DateTime NewDate;
                if (IncludeBalanceDateTransactions)
                {
                    // With IncludeBalanceDateTransactions, the end date is cut to midnight and
                    // moved one day forward. The strict less-than then admits every entry dated
                    // anywhere on the end day.
                    NewDate = new DateTime(pDPCCstruct.DiapazonEndDate.Year, pDPCCstruct.DiapazonEndDate.Month, pDPCCstruct.DiapazonEndDate.Day).AddDays(1);
                    Result = "WHERE [ViewOA_AccountStatement].[Transaction date]>=" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonStartDate, ActiveDatabase.isDBCompactEdition) + " AND [ViewOA_AccountStatement].[Transaction date]<" + MyDORVOTRO_Tools.SQLDateTime(NewDate, ActiveDatabase.isDBCompactEdition);
                }
                else if (pExcludeOA_TransactionsID!=0)
                {
                    // With an excluded transaction ID, the filter keeps entries before the end
                    // date, plus entries at exactly the end date whose transaction ID is lower
                    // than the given one. For example, with ID 500, transactions 499 and lower on
                    // that date are included, and 500 and later ones are left out.
                    Result = "WHERE (([ViewOA_AccountStatement].[Transaction date]>=" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonStartDate, ActiveDatabase.isDBCompactEdition) + " AND [ViewOA_AccountStatement].[Transaction date]<" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonEndDate, ActiveDatabase.isDBCompactEdition)
                                                + ") OR ([ViewOA_AccountStatement].[Transaction date]=" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonEndDate, ActiveDatabase.isDBCompactEdition) + " AND [ViewOA_AccountStatement].[OA_TransactionsID]<" + pExcludeOA_TransactionsID.ToString() + "))";
                }
                else
                {
                    Result = "WHERE [ViewOA_AccountStatement].[Transaction date]>=" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonStartDate, ActiveDatabase.isDBCompactEdition) + " AND [ViewOA_AccountStatement].[Transaction date]<" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonEndDate, ActiveDatabase.isDBCompactEdition);
                }

                // The currency filter is skipped when CurrenciesIDs is empty, 0 or -1. Cost centre
                // and cost unit filters are skipped only when their lists are empty. Every ID list
                // goes through IntegerIDList before it is placed inside IN.
                Result = Result
                    + ((MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CurrenciesIDs) != "" && MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CurrenciesIDs) != "0" && MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CurrenciesIDs) != "-1") ? " AND [ViewOA_AccountStatement].[OA_CurrenciesID] IN (" + IntegerIDList(MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CurrenciesIDs)) + ")" : "")
                    + ((MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostCentreIDs) != "") ? "AND [ViewOA_AccountStatement].[OA_CostCentreID] IN (" + IntegerIDList(MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostCentreIDs)) + ")" : "")
                    + ((MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostUnitIDs) != "") ? " AND [ViewOA_AccountStatement].[OA_CostUnitID] IN (" + IntegerIDList(MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostUnitIDs)) + ")" : "");

                // The extra condition may arrive with or without a leading WHERE. It is detected
                // case-insensitively after trimming and only when the text is longer than the
                // keyword. For example, WHERE [Account]=N'501' becomes AND [Account]=N'501' after
                // the period conditions.
                if (CurretWHERE.Trim() != "")
                {
                    bool StartsWithWhere = false;
                    if (CurretWHERE.Trim().Length > "WHERE ".Length)
                    {
                        if (CurretWHERE.Trim().Substring(0, "WHERE ".Length).ToUpper() == "WHERE ")
                        {
                            StartsWithWhere = true;
                        }
                    }
                    if (StartsWithWhere)
                    {
                        Result = Result + " AND " + CurretWHERE.Trim().Substring("WHERE ".Length);
                    }
                    else
                    {
                        Result = Result + " AND " + CurretWHERE.Trim();
                    }
                }
            }
            else
            {
                Result = CurretWHERE;
            }

            return Result;
        }

        /// <summary>
        /// Keeps only the comma-separated parts that parse as invariant-culture integers and
        /// rewrites them in canonical form. For example, 3, x,07 becomes 3,7. If nothing parses, it
        /// returns NULL, so IN (NULL) matches no rows instead of producing invalid SQL.
        /// </summary>
        private static string IntegerIDList(string IDs)
        {
            List<string> Result = new List<string>();
            foreach (string Part in IDs.Split(','))
            {
                int ID;
                if (int.TryParse(Part.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out ID))
                {
                    Result.Add(ID.ToString(CultureInfo.InvariantCulture));
                }
            }
            return Result.Count > 0 ? string.Join(",", Result) : "NULL";
        }

        /// <summary>
        /// Delegates to Tools with the database stored by the last ListFillData. The index refers
        /// to a row of the table passed in, and any warning comes back through WarningText.
        /// </summary>
        public bool MoveTransactionUp(DataTable ListDataTable, int CurrenctIndex, ref string WarningText)
        {
            return MyTools.MoveTransactionUp(this.ActiveDatabase, ListDataTable, CurrenctIndex, ref WarningText);
        }
        /// <summary>
        /// Mirror of MoveTransactionUp with the same dependence on the stored database and the same
        /// warning handling.
        /// </summary>
        public bool MoveTransactionDown(DataTable ListDataTable, int CurrenctIndex, ref string WarningText)
        {
            return MyTools.MoveTransactionDown(this.ActiveDatabase, ListDataTable, CurrenctIndex, ref WarningText);
        }

    }
}
