/*
 * Builds a two-sided trial balance listing in one DataTable, with active accounts in the left
 * columns and passive accounts in the right columns, paired row by row by position. ListFillData
 * stores the database and describes four views to read, then calls ListRefresh. ListRefresh loads
 * per-account balances into the Balances field and collects leaf accounts whose balance runs
 * against their type into NegativeBalances. If it finds any, it raises NegativeBalanceDetected,
 * and a handler may cancel the rest of the run. Otherwise it reads the views, rewrites Balances
 * through relation transfers and category covering (each change rolled up to parent accounts by
 * SumUp), and then writes header, account, sum and total rows. ListRefresh relies on the query
 * array and database that ListFillData sets, so ListFillData must run first.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.InteropServices;

namespace OA_BusinessObject
{
    /// <summary>
    /// ComVisible(true) exposes the class to COM clients, including its public fields, methods and
    /// the NegativeBalanceDetected event.
    /// </summary>
    [ComVisible(true)]
    public class TrialBalance
    {
        /// <summary>
        /// Holds four read descriptions, one per view: 0 is active accounts, 1 is passive accounts,
        /// 2 is account relations and 3 is categories. ListFillData creates them, and each
        /// ListRefresh overwrites their WHERE strings with permission filters before reading.
        /// </summary>
        private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        /// <summary>
        /// ReadDataFromDatabase fills these tables in the same order as
        /// MySaveDataToDatabaseForList. Index 0 and 1 drive the two sides of the list, index 2
        /// feeds ProcessAccountRelations and index 3 feeds ProcessAccountCategories.
        /// </summary>
        private DataTable[] WorkingDataTableForList;
        /// <summary>
        /// Key column name that ListSynchronizeOneRecord hands to SynchronizeDataTableOneRecord, in
        /// place of its own ID_FieldName argument.
        /// </summary>
        public string IDFieldName = "ID";
        private GalmeBex.DORVOTRO_Tools MyDORVOTRO_Tools = new GalmeBex.DORVOTRO_Tools();
        /// <summary>
        /// Loader whose ListFillData fills the Balances field at the start of every ListRefresh.
        /// </summary>
        private Balances MyBalances = new Balances();

        /// <summary>
        /// Per-account balance rows, found by OA_AccountsID and by ParentID and also carrying Type,
        /// Leaf and OA_DebitorCreditorID. The private methods read and rewrite its debit and credit
        /// columns in place. The figures the list shows therefore depend on every transfer and
        /// covering step run before the list rows are written.
        /// </summary>
        private DataTable Balances = new DataTable();
        /// <summary>
        /// Replaced by the DataBase passed to ListFillData. ListRefresh uses it for permission
        /// checks, connections, transactions, the command timeout and error logging.
        /// </summary>
        private DataBase ActiveDatabase = new DataBase();
        /// <summary>
        /// ListRefresh sets this to false just before raising NegativeBalanceDetected. A handler
        /// that sets it to true makes ListRefresh return true with the list table holding its
        /// columns but no rows, while NegativeBalances stays filled.
        /// </summary>
        public bool CancelFurtherCalculations;
        /// <summary>
        /// Passed as the event argument when NegativeBalanceDetected fires. It is null unless a
        /// caller assigns it.
        /// </summary>
        public EventArgs e = null;
        public delegate void NegativeBalanceDetectedHandler(TrialBalance m, EventArgs e);
        /// <summary>
        /// Backing delegate for the event. ListRefresh reads this field directly to invoke the
        /// subscribers.
        /// </summary>
        private NegativeBalanceDetectedHandler negativeBalanceDetected;

        public event NegativeBalanceDetectedHandler NegativeBalanceDetected
        {
            // Adds a handler without a lock. The new handler is combined into a snapshot, and the
            // result is stored only if the field still holds that snapshot. CompareExchange
            // returns the value it found, so if another thread changed the field in between,
            // current differs from handler and the loop retries on the fresh value, losing no
            // subscription.
            add
            {
                NegativeBalanceDetectedHandler handler;
                NegativeBalanceDetectedHandler current = negativeBalanceDetected;
                do
                {
                    handler = current;
                    NegativeBalanceDetectedHandler combined = (NegativeBalanceDetectedHandler)Delegate.Combine(handler, value);
                    current = System.Threading.Interlocked.CompareExchange<NegativeBalanceDetectedHandler>(ref negativeBalanceDetected, combined, handler);
                }
                while (current != handler);
            }
            // Removes a handler with the same retry loop, using Delegate.Remove. Removing a
            // handler that was never added leaves the invocation list as it was.
            remove
            {
                NegativeBalanceDetectedHandler handler;
                NegativeBalanceDetectedHandler current = negativeBalanceDetected;
                do
                {
                    handler = current;
                    NegativeBalanceDetectedHandler reduced = (NegativeBalanceDetectedHandler)Delegate.Remove(handler, value);
                    current = System.Threading.Interlocked.CompareExchange<NegativeBalanceDetectedHandler>(ref negativeBalanceDetected, reduced, handler);
                }
                while (current != handler);
            }
        }


        /// <summary>
        /// Rebuilt by each ListRefresh with Account, Name and Balance columns. Balance is debit
        /// minus credit for Type 0 rows and credit minus debit for Type 1 rows, and the filter
        /// admits only rows where that difference is below zero.
        /// </summary>
        public DataTable NegativeBalances;


        /// <summary>
        /// Adapters that ReadDataFromDatabase takes by ref, one for the SQL Server CE connection
        /// and one for the SqlClient connection. Keeping them as fields keeps whatever the call
        /// assigns available across refreshes.
        /// </summary>
        private SqlDataAdapter DBSqlDataAdapter;
        private SqlCeDataAdapter DBCeSqlCeDataAdapter;


        /// <summary>
        /// Runs ListFillData with the structure from pDPCC and returns the table it produced,
        /// without passing on the boolean result. When the load fails or a handler cancels, the
        /// returned table holds the eight list columns and no rows.
        /// </summary>
        public DataTable GetDataTable(DataBase pActiveDataBase, DPCC pDPCC)
        {

            DataTable data1;
            data1 = new DataTable();

            DataTable data2;
            data2 = new DataTable();

            
            // ListRefresh assigns a new table through this ref, so the instance created above is
            // discarded and the caller receives the new one.
            ListFillData(pActiveDataBase, ref data1, pDPCC.Structure);
            return data1;
        }


        /// <summary>
        /// Records the database, describes the four views and delegates to ListRefresh. The two
        /// account views are sorted by SequenceNumber. ListRefresh groups by position, so a group
        /// header row (OA_AccountsID 0) must come in sequence before the accounts that belong to
        /// it.
        /// </summary>
        public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable,GalmeBex.DPCCstruct pDPCCstruct)
        {
            
            ActiveDatabase = pActiveDataBase;
            // Fresh arrays on each call, sized to match the four views configured below and the
            // four indexes ListRefresh reads.
            MySaveDataToDatabaseForList = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[4];
            WorkingDataTableForList = new DataTable[4];
            MySaveDataToDatabaseForList[0].TableName = @"ViewOA_ActiveTrialBalanceAccounts";
            MySaveDataToDatabaseForList[0].ID_FieldName = @"OA_TrialBalanceAccountsID";
            MySaveDataToDatabaseForList[0].ORDERBY_String = @"[SequenceNumber]";
            MySaveDataToDatabaseForList[0].WHERE_String = "";
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = 0;
            MySaveDataToDatabaseForList[1].TableName = @"ViewOA_PassiveTrialBalanceAccounts";
            MySaveDataToDatabaseForList[1].ID_FieldName = @"OA_TrialBalanceAccountsID";
            MySaveDataToDatabaseForList[1].ORDERBY_String = @"[SequenceNumber]";
            MySaveDataToDatabaseForList[1].WHERE_String = "";
            MySaveDataToDatabaseForList[1].SELECT_TOP_RecordsCount = 0;
            // The relation view's rows must carry MainAccountID, CorrAccountID and Debit, which
            // ProcessAccountRelations reads by name. An empty ORDERBY means relations are applied
            // in whatever order the read returns them.
            MySaveDataToDatabaseForList[2].TableName = @"ViewOA_TrialBalanceAccountsRelations";
            MySaveDataToDatabaseForList[2].ID_FieldName = @"OA_TrialBalanceAccountsRelationsID";
            MySaveDataToDatabaseForList[2].ORDERBY_String = @"";
            MySaveDataToDatabaseForList[2].WHERE_String = "";
            MySaveDataToDatabaseForList[2].SELECT_TOP_RecordsCount = 0;
            // The category view's rows must carry AccountsID1 and AccountsID2, which
            // ProcessAccountCategories reads by name.
            MySaveDataToDatabaseForList[3].TableName = @"ViewOA_TrialBalanceCategories";
            MySaveDataToDatabaseForList[3].ID_FieldName = @"OA_TrialBalanceCategoriesID";
            MySaveDataToDatabaseForList[3].ORDERBY_String = @"";
            MySaveDataToDatabaseForList[3].WHERE_String = "";
            MySaveDataToDatabaseForList[3].SELECT_TOP_RecordsCount = 0;

            return ListRefresh(ref ListDataTable, pDPCCstruct);
        }
        /// <summary>
        /// Rebuilds ListDataTable from scratch. Returns false when loading balances fails, or when
        /// reading the views fails, in which case the error is also logged. Returns true with no
        /// list rows when there are no balances or a handler cancels, and returns true otherwise.
        /// </summary>
        public bool ListRefresh(ref DataTable ListDataTable, GalmeBex.DPCCstruct pDPCCstruct)
        {

            int i;
            int accountId;
            double groupSum;
            double total;
            DataRow row;
            int passiveRowIndex;
            string groupName;

            string varComment_Active;
            string varComment_Passive;

            // Default label used by a Sum row when a side's first row is an account rather than a
            // group header.
            groupName = "(No group name)";
            total = 0;
            groupSum = 0D;
            // One-based count of right-hand cells written so far. Right-hand cell k goes into
            // existing row k-1, or into a new row appended when k exceeds the table's row count.
            passiveRowIndex = 0;

            // Left columns are Account1, Comment1 and Balance1, and right columns are Account2,
            // Comment2 and Balance2. Separator is always written as an empty string. ID is filled
            // in only after both sides are written.
            ListDataTable = new DataTable();
            var _with2 = ListDataTable;
            _with2.Columns.Add("ID", typeof(int));
            _with2.Columns.Add("Account1", typeof(string));
            _with2.Columns.Add("Comment1", typeof(string));
            _with2.Columns.Add("Balance1", typeof(double));
            _with2.Columns.Add("Separator", typeof(string));
            _with2.Columns.Add("Account2", typeof(string));
            _with2.Columns.Add("Comment2", typeof(string));
            _with2.Columns.Add("Balance2", typeof(double));

            // Recreated for every refresh, so the event reflects only the accounts found in this
            // run.
            NegativeBalances = new DataTable();
            var _with3 = NegativeBalances;
            _with3.Columns.Add("Account", typeof(string));
            _with3.Columns.Add("Name", typeof(string));
            _with3.Columns.Add("Balance", typeof(double));
            
            GalmeBex.DPCCstruct _with4 = pDPCCstruct;
            _with4.ShowZeroResults = true;

            // Fills the Balances field through the ref. A false result ends the refresh before any
            // list row is added.
            if (!MyBalances.ListFillData(ActiveDatabase,ref Balances, _with4, 0, "", "", false))
                return false;
            // With no balances, returns true with an empty list, without raising the event.
            if (this.Balances.Rows.Count == 0)
                return true;

            // CurrenciesIDs picks the pair of Balances columns used by every step below. "0"
            // selects the equivalent columns, "-1" selects the equivalent2 columns, and any other
            // value selects the balance columns. getActiveBalance and getPassiveBalance repeat
            // this choice, so all three must stay in step.
            if (pDPCCstruct.CurrenciesIDs == "0")
            {
                varComment_Active = "Debit equivalent";
                varComment_Passive = "Credit equivalent";
            }
            else if (pDPCCstruct.CurrenciesIDs == "-1")
            {
                varComment_Active = "Debit equivalent2";
                varComment_Passive = "Credit equivalent2";
            }
            else
            {
                varComment_Active = "Debit balance";
                varComment_Passive = "Credit balance";
            }

            // Runs on the balances as loaded, before relation transfers and covering rewrite them.
            FillNegativeBalanceTable(Balances, ref NegativeBalances, varComment_Active, varComment_Passive);

            // The event fires only when at least one row was found. With no subscribers, the flag
            // stays false and the refresh continues.
            if (NegativeBalances.Rows.Count > 0)
            {
                
                CancelFurtherCalculations = false;
                if (negativeBalanceDetected != null)
                    negativeBalanceDetected(this,e);
                if (CancelFurtherCalculations)
                    return true;
            }

            // A view the database reports as unreadable gets WHERE "1=2", which matches no rows,
            // so its working table comes back empty and the steps using it do nothing. A readable
            // view's WHERE is replaced by the filter GetViewPermission builds from the current
            // WHERE string.
            for (i = 0; i <= MySaveDataToDatabaseForList.Length - 1; i++)
            {
                if (!ActiveDatabase.IsTableReadable(MySaveDataToDatabaseForList[i].TableName, MySaveDataToDatabaseForList[i].ViewForPermission))
                    MySaveDataToDatabaseForList[i].WHERE_String = "1=2";
                else
                    MySaveDataToDatabaseForList[i].WHERE_String = ActiveDatabase.GetViewPermission(MySaveDataToDatabaseForList[i].TableName, MySaveDataToDatabaseForList[i].WHERE_String, -1);
            }

            // Reads all four views into WorkingDataTableForList in one call, passing both the CE
            // and SqlClient connections, transactions and adapters. On failure, the tools' error
            // number, description and command are recorded through ErrorAdd before returning
            // false.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
                return false;
            }

            // Both passes rewrite Balances in place. The covering pass therefore compares amounts
            // already moved by the relation transfers, and swapping the two calls changes the
            // results.
            ProcessAccountRelations(ref Balances, varComment_Active, varComment_Passive);//Рассчитывание корр счетов
            ProcessAccountCategories(ref Balances, varComment_Active, varComment_Passive);//Резервы и считалки



            // Builds the left side from the active view in SequenceNumber order. A row with
            // OA_AccountsID 0 is a group header, and any other row is an account. Example: rows
            // H1, A, B, H2, C yield header H1, A, B, Sum H1, header H2 and C, and the block after
            // the loop adds Sum H2 and Total, giving eight rows.
            for (i = 0; i <= WorkingDataTableForList[0].Rows.Count - 1; i++)
            {
                accountId = MyDORVOTRO_Tools.GetIntValue(WorkingDataTableForList[0].Rows[i]["OA_AccountsID"].ToString());

                if (accountId == 0)
                {
                    // Only the view's first row opens a group without closing one. If that first
                    // row is an account, the first Sum row carries "(No group name)".
                    if (i == 0)
                    {
                        groupName = WorkingDataTableForList[0].Rows[i]["Comment1"].ToString();
                        if (groupName.Trim() == "")
                            groupName = "(No group name)";

                        row = ListDataTable.NewRow();
                        row["Account1"] = "";
                        row["Comment1"] = groupName;
                        row["Balance1"] = DBNull.Value;
                        row["Separator"] = "";
                        row["Account2"] = "";
                        row["Comment2"] = "";
                        row["Balance2"] = DBNull.Value;
                        ListDataTable.Rows.Add(row);
                    }
                    else
                    {
                        // A later header first closes the group that just ended with its Sum row,
                        // then writes its own header row and restarts groupSum.
                        row = ListDataTable.NewRow();
                        row["Account1"] = "Sum";
                        row["Comment1"] = groupName;
                        row["Balance1"] = groupSum;
                        row["Separator"] = "";
                        row["Account2"] = "";
                        row["Comment2"] = "";
                        row["Balance2"] = DBNull.Value;
                        ListDataTable.Rows.Add(row);

                        groupName = WorkingDataTableForList[0].Rows[i]["Comment1"].ToString();
                        if (groupName.Trim() == "")
                            groupName = "(No group name)";

                        row = ListDataTable.NewRow();
                        row["Account1"] = "";
                        row["Comment1"] = groupName;
                        row["Balance1"] = DBNull.Value;
                        row["Separator"] = "";
                        row["Account2"] = "";
                        row["Comment2"] = "";
                        row["Balance2"] = DBNull.Value;
                        ListDataTable.Rows.Add(row);

                        groupSum = 0D;
                    }
                }
                else
                {
                    row = ListDataTable.NewRow();
                    row["Account1"] = WorkingDataTableForList[0].Rows[i]["Account"];
                    row["Comment1"] = WorkingDataTableForList[0].Rows[i]["Comment1"];
                    // The account's balance is debit minus credit from Balances. An account with
                    // no Balances row shows 0.
                    row["Balance1"] = getActiveBalance(MyDORVOTRO_Tools.GetIntValue(WorkingDataTableForList[0].Rows[i]["OA_AccountsID"].ToString()), pDPCCstruct);
                    row["Separator"] = "";
                    row["Account2"] = "";
                    row["Comment2"] = "";
                    row["Balance2"] = DBNull.Value;
                    ListDataTable.Rows.Add(row);

                    // groupSum covers only the current group, while total runs across every
                    // account on the left side, so the Total row equals the sum of all Sum rows.
                    groupSum = groupSum + Convert.ToDouble(row["Balance1"]);
                    total = total + Convert.ToDouble(row["Balance1"]);
                }
            }

            // Closing rows are written only when the left side produced at least one row. Balance2
            // starts at 0 on these two rows rather than DBNull, and it keeps that value unless the
            // right-hand pass writes into them.
            if (ListDataTable.Rows.Count > 0)
            {
                row = ListDataTable.NewRow();
                row["Account1"] = "Sum";
                row["Comment1"] = groupName;
                row["Balance1"] = groupSum;
                row["Separator"] = "";
                row["Account2"] = "";
                row["Comment2"] = "";
                row["Balance2"] = 0;
                ListDataTable.Rows.Add(row);

                row = ListDataTable.NewRow();
                row["Account1"] = "Total";
                row["Comment1"] = "Actives";
                row["Balance1"] = total;
                row["Separator"] = "";
                row["Account2"] = "";
                row["Comment2"] = "";
                row["Balance2"] = 0;
                ListDataTable.Rows.Add(row);
            }


            // The right side reuses the same accumulators and pairs with left rows purely by
            // position, not by group. Example: with eight left rows, passive rows H, a, b, H2, c
            // produce eight right cells (H, a, b, Sum, H2, c, Sum, Total) that fill rows one to
            // eight exactly, and a ninth cell would append a row with blank left cells.
            groupName = "(No group name)";
            groupSum = 0D;
            total = 0D;
            bool newRow;
            for (i = 0; i <= WorkingDataTableForList[1].Rows.Count - 1; i++)
            {
                newRow = false;
                // Advances to the next right-hand position before deciding whether that position
                // is an existing row or a new one.
                passiveRowIndex = ++passiveRowIndex;
                if (passiveRowIndex > ListDataTable.Rows.Count)
                    newRow = true;
                accountId = MyDORVOTRO_Tools.GetIntValue(WorkingDataTableForList[1].Rows[i]["OA_AccountsID"].ToString());
                
                if (accountId == 0)
                {
                    if (i == 0)
                    {
                        groupName = WorkingDataTableForList[1].Rows[i]["Comment1"].ToString();
                        if (groupName.Trim() == "")
                            groupName = "(No group name)";
                        // Appended rows get empty left cells and DBNull in Balance1, matching the
                        // blanks used elsewhere in the table.
                        if (newRow)
                        {
                            row = ListDataTable.NewRow();

                            row["Account1"] = "";
                            row["Comment1"] = "";
                            row["Balance1"] = DBNull.Value;
                            row["Separator"] = "";
                        }
                        else
                            row = ListDataTable.Rows[passiveRowIndex - 1];
                        row["Account2"] = "";
                        row["Comment2"] = groupName;
                        row["Balance2"] = DBNull.Value;
                        if (newRow)
                            ListDataTable.Rows.Add(row);
                    } else 
                    {
                        if (newRow)
                        {
                            row = ListDataTable.NewRow();
                            row["Separator"] = "";
                            row["Account1"] = "";
                            row["Comment1"] = "";
                            row["Balance1"] = DBNull.Value;
                        } else
                            row = ListDataTable.Rows[passiveRowIndex - 1];
                        row["Account2"] = "Sum";
                        row["Comment2"] = groupName;
                        row["Balance2"] = groupSum;
                        if (newRow)
                            ListDataTable.Rows.Add(row);

                        newRow = false;
                        // A header after the first occupies two right-hand positions, one for the
                        // closing Sum and one for the new header, so the index advances a second
                        // time here.
                        passiveRowIndex = ++passiveRowIndex;
                        if (passiveRowIndex > ListDataTable.Rows.Count)
                            newRow = true;

                        groupName = WorkingDataTableForList[1].Rows[i]["Comment1"].ToString();
                        if (groupName.Trim() == "") 
                            groupName = "(No group name)";
                        if (newRow)
                        {
                            row = ListDataTable.NewRow();
                            row["Separator"] = "";
                            row["Account1"] = "";
                            row["Comment1"] = "";
                            row["Balance1"] = DBNull.Value;
                        }
                        else
                            row = ListDataTable.Rows[passiveRowIndex - 1];
                        row["Account2"] = "";
                        row["Comment2"] = groupName;
                        row["Balance2"] = DBNull.Value;
                        if (newRow)
                            ListDataTable.Rows.Add(row);

                        groupSum = 0D;
                    }
                } else {
                    if (newRow)
                    {
                        row = ListDataTable.NewRow();
                        row["Separator"] = "";
                        row["Account1"] = "";
                        row["Comment1"] = "";
                        row["Balance1"] = DBNull.Value;
                    } else
                        row = ListDataTable.Rows[passiveRowIndex - 1];
                    // Only the right-hand cells are written into an existing row, so the left-hand
                    // account already there is kept.
                    row["Account2"] = WorkingDataTableForList[1].Rows[i]["Account"];
                    row["Comment2"] = WorkingDataTableForList[1].Rows[i]["Comment1"];
                    // The passive balance is credit minus debit, the opposite sign to the left
                    // side's figure for the same Balances row.
                    row["Balance2"] = getPassiveBalance(MyDORVOTRO_Tools.GetIntValue(WorkingDataTableForList[1].Rows[i]["OA_AccountsID"].ToString()), pDPCCstruct);
                    if (newRow)
                        ListDataTable.Rows.Add(row);

                    groupSum = groupSum + Convert.ToDouble(row["Balance2"]);
                    total = total + Convert.ToDouble(row["Balance2"]);
                }
            }

            // passiveRowIndex is above zero only when the passive view returned at least one row.
            // The closing Sum and the Total take the next two positions, and each is appended if
            // it falls beyond the table.
            if (passiveRowIndex > 0)
            {
                newRow = false;
                passiveRowIndex = ++passiveRowIndex;
                if (passiveRowIndex > ListDataTable.Rows.Count)
                    newRow = true;

                if (newRow)
                {
                    row = ListDataTable.NewRow();
                    row["Separator"] = "";
                    row["Account1"] = "";
                    row["Comment1"] = "";
                    row["Balance1"] = DBNull.Value;
                }
                else
                    row = ListDataTable.Rows[passiveRowIndex - 1];
                row["Account2"] = "Sum";
                row["Comment2"] = groupName;
                row["Balance2"] = groupSum;

                if (newRow)
                    ListDataTable.Rows.Add(row);


                newRow = false;
                passiveRowIndex = ++passiveRowIndex;
                if (passiveRowIndex > ListDataTable.Rows.Count)
                    newRow = true;

                if (newRow)
                {
                    row = ListDataTable.NewRow();
                    row["Separator"] = "";
                    row["Account1"] = "";
                    row["Comment1"] = "";
                    row["Balance1"] = DBNull.Value;
                }
                else
                    row = ListDataTable.Rows[passiveRowIndex - 1];
                row["Account2"] = "Total";
                row["Comment2"] = "Passives";
                row["Balance2"] = total;
                if (newRow)
                    ListDataTable.Rows.Add(row);
            }

            // IDs are one-based row positions, assigned after both sides are written so that
            // appended rows are numbered too.
            if (ListDataTable.Rows.Count > 0)
            {
                for (i = 0; i <= ListDataTable.Rows.Count - 1; i++)
                    ListDataTable.Rows[i]["ID"] = i + 1;
            }

            // Runs after numbering. RemoveZeroResults moves cells between rows and deletes only
            // rows at the end, so the remaining IDs still count up from 1.
            if (!pDPCCstruct.ShowZeroResults)
                RemoveZeroResults(ref ListDataTable);

            return true;
            

        }



        /// <summary>
        /// Uses only the first Balances row for the account and returns debit minus credit, rounded
        /// to 8 places, for the column pair picked by CurrenciesIDs. Returns 0 when no row matches.
        /// Example: debit 150 and credit 40 give 110.
        /// </summary>
        private double getActiveBalance(int OA_AccountsID, GalmeBex.DPCCstruct pDPCCstruct)
        {
    
            double to = 0D;
            DataRow[] rows;

            rows = Balances.Select("[OA_AccountsID]='" + OA_AccountsID.ToString() + "'");
            if (rows.Length > 0)
            {
            
                if (pDPCCstruct.CurrenciesIDs == "0")
                    to = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(rows[0]["Debit equivalent"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(rows[0]["Credit equivalent"].ToString(), 8), 8);
                else if (pDPCCstruct.CurrenciesIDs == "-1")
                    to = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(rows[0]["Debit equivalent2"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(rows[0]["Credit equivalent2"].ToString(), 8), 8);
                else 
                    to = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(rows[0]["Debit balance"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(rows[0]["Credit balance"].ToString(), 8), 8);
                
            }
            return to;
        }

        /// <summary>
        /// Mirror of getActiveBalance returning credit minus debit, so the same debit 150 and
        /// credit 40 give -110 here.
        /// </summary>
        private double getPassiveBalance(int OA_AccountsID, GalmeBex.DPCCstruct pDPCCstruct)
        {
         
            double to = 0D;
            DataRow[] rows;

            rows = Balances.Select("[OA_AccountsID]='" + OA_AccountsID.ToString() + "'");
            if (rows.Length > 0)
            {
                if (pDPCCstruct.CurrenciesIDs == "0")
                    to = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(rows[0]["Credit equivalent"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(rows[0]["Debit equivalent"].ToString(), 8), 8);
                else if (pDPCCstruct.CurrenciesIDs == "-1")
                    to = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(rows[0]["Credit equivalent2"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(rows[0]["Debit equivalent2"].ToString(), 8), 8);
                else 
                    to = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(rows[0]["Credit balance"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(rows[0]["Debit balance"].ToString(), 8), 8);
            }
            return to;
        }

        /// <summary>
        /// Refreshes a single record of ListDataTable from ViewName by its ID through
        /// SynchronizeDataTableOneRecord. The ActiveDatabase parameter, not the field of the same
        /// name, supplies the connections, transactions and timeout.
        /// </summary>
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase,DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }

        /// <summary>
        /// Climbs the parent chain from ParentID. At each level it sets the parent row's debit and
        /// credit to the sums over its direct children, then moves to that parent's own ParentID.
        /// It stops when the ID is 0 or below, when no children are found, or when the parent row
        /// is missing. Example: children with 10/0 and 5/3 give their parent 15/3, and the
        /// grandparent is then summed including those new values.
        /// </summary>
        private void SumUp(int ParentID, ref DataTable Balances, string DebitFieldName, string CreditFieldName)
        {
            DataRow[] rows;
            double vDebit;
            double vCredit;

            vDebit = 0D;
            vCredit = 0D;


            while (ParentID > 0)
            {

                rows = Balances.Select("[ParentID]='" + ParentID.ToString() + "'");
                if (rows.Length > 0)
                {
                    for (int a = 0; a <= rows.Length - 1; a++)
                    {

                        vDebit = vDebit + MyDORVOTRO_Tools.GetDoubleValue(rows[a][DebitFieldName].ToString(), 8);
                        vCredit = vCredit + MyDORVOTRO_Tools.GetDoubleValue(rows[a][CreditFieldName].ToString(), 8);
                    }
                    rows = Balances.Select("[OA_AccountsID]='" + ParentID.ToString() + "'");
                    if (rows.Length > 0)
                    {
                        rows[0][DebitFieldName] = vDebit;
                        rows[0][CreditFieldName] = vCredit;
                        ParentID = MyDORVOTRO_Tools.GetIntValue(rows[0]["ParentID"].ToString());
                        // Cleared so the next level up sums only its own children.
                        vDebit = 0;
                        vCredit = 0;
                    }
                    else
                        break;
                }
                else
                    break;
            }
        }

        /// <summary>
        /// Collects Type 0 leaves whose credit exceeds their debit, then Type 1 leaves whose debit
        /// exceeds their credit, so all Type 0 rows come first. In the filter, Isnull treats a
        /// missing amount as 0. Example: a Type 0 leaf with debit 20 and credit 50 is stored as
        /// -30, and a Type 1 leaf with debit 70 and credit 25 is stored as -45.
        /// </summary>
        private void FillNegativeBalanceTable(DataTable Balances, ref DataTable NegativeBalances, string DebitFieldName, string CreditFieldName)
        {
            DataRow[] rows;
            DataRow new_row;
            int a;

            rows = Balances.Select("[Type]=0 AND [Leaf]=True AND (Isnull([" + CreditFieldName + "],0)>Isnull([" + DebitFieldName + "],0))");

            if (rows.Length > 0)
            {
                for (a = 0; a <= rows.Length - 1; a++)
                {
                    new_row = NegativeBalances.NewRow();
                    new_row["Account"] = rows[a]["Account"];
                    new_row["Name"] = rows[a]["Name"];
                    new_row["Balance"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(rows[a][DebitFieldName].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(rows[a][CreditFieldName].ToString(), 8), 8);
                    NegativeBalances.Rows.Add(new_row);
                }
            }


            rows = Balances.Select("[Type]=1 AND [Leaf]=True AND (Isnull([" + DebitFieldName + "],0)>Isnull([" + CreditFieldName + "],0))");
            if (rows.Length > 0)
            {
                for (a = 0; a <= rows.Length - 1; a++)
                {
                    new_row = NegativeBalances.NewRow();
                    new_row["Account"] = rows[a]["Account"];
                    new_row["Name"] = rows[a]["Name"];
                    new_row["Balance"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(rows[a][CreditFieldName].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(rows[a][DebitFieldName].ToString(), 8), 8);
                    NegativeBalances.Rows.Add(new_row);
                }
            }
        }


        /// <summary>
        /// Applies each relation whose main and corresponding accounts both exist in Balances, in
        /// the working table's order, so a later relation sees the amounts moved by earlier ones.
        /// The relation moves one side's amount from the main account onto the corresponding
        /// account, then reduces each of the two rows to a single side. Finally it rolls both
        /// parent chains up.
        /// </summary>
        private void ProcessAccountRelations(ref DataTable Balances, string DebitFieldName, string CreditFieldName)//Рассчитывание корр счетов
        {
            DataRow[] MainRows;
            DataRow[] CorrRows;

            // Nothing to adjust when either the balances or the relation rows are empty.
            if (Balances.Rows.Count == 0)
                return;
            if (WorkingDataTableForList[2].Rows.Count == 0)
                return;

            for (int a = 0; a <= WorkingDataTableForList[2].Rows.Count - 1; a++)
            {
                MainRows = Balances.Select("[OA_AccountsID] ='" + WorkingDataTableForList[2].Rows[a]["MainAccountID"].ToString() + "'");
                CorrRows = Balances.Select("[OA_AccountsID] ='" + WorkingDataTableForList[2].Rows[a]["CorrAccountID"].ToString() + "'");
                if (MainRows.Length > 0 && CorrRows.Length > 0)
                {
                    // Only the string "1" selects the debit transfer. Any other value, including
                    // an empty or null field, moves credit instead.
                    if (WorkingDataTableForList[2].Rows[a]["Debit"].ToString() == "1")
                    {
                        CorrRows[0][DebitFieldName] = MyDORVOTRO_Tools.GetDoubleValue(CorrRows[0][DebitFieldName].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(MainRows[0][DebitFieldName].ToString(), 8);
                        MainRows[0][DebitFieldName] = 0;
                    } else 
                    {
                        CorrRows[0][CreditFieldName] = Math.Round( (MyDORVOTRO_Tools.GetDoubleValue(CorrRows[0][CreditFieldName].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(MainRows[0][CreditFieldName].ToString(), 8)),8);
                        MainRows[0][CreditFieldName] = 0;
                    }

                    // Type 0 keeps debit minus credit in the debit column and zeroes credit, while
                    // any other type keeps credit minus debit in the credit column and zeroes
                    // debit. The kept value can be negative. Example: a Type 0 row with debit 120
                    // and credit 50 becomes 70/0, and a Type 1 row with debit 0 and credit 30
                    // becomes 0/30.
                    if (MyDORVOTRO_Tools.GetIntValue(CorrRows[0]["Type"].ToString()) == 0) 
                    {
                        CorrRows[0][DebitFieldName] = Math.Round( (MyDORVOTRO_Tools.GetDoubleValue(CorrRows[0][DebitFieldName].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(CorrRows[0][CreditFieldName].ToString(), 8)),8);
                        CorrRows[0][CreditFieldName] = 0;
                    } else
                    {
                        CorrRows[0][CreditFieldName] = Math.Round( (MyDORVOTRO_Tools.GetDoubleValue(CorrRows[0][CreditFieldName].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(CorrRows[0][DebitFieldName].ToString(), 8)),8);
                        CorrRows[0][DebitFieldName] = 0;
                    }

                    if (MyDORVOTRO_Tools.GetIntValue(MainRows[0]["Type"].ToString()) == 0)
                    {
                        MainRows[0][DebitFieldName] = Math.Round( (MyDORVOTRO_Tools.GetDoubleValue(MainRows[0][DebitFieldName].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(MainRows[0][CreditFieldName].ToString(), 8)),8);
                        MainRows[0][CreditFieldName] = 0;
                    } else 
                    {
                        MainRows[0][CreditFieldName] = Math.Round( (MyDORVOTRO_Tools.GetDoubleValue(MainRows[0][CreditFieldName].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(MainRows[0][DebitFieldName].ToString(), 8)),8);
                        MainRows[0][DebitFieldName] = 0;
                    }

                    // Both accounts changed, so both parent chains are recomputed to keep group
                    // rows consistent with their leaves.
                    SumUp(MyDORVOTRO_Tools.GetIntValue(MainRows[0]["ParentID"].ToString()), ref Balances, DebitFieldName, CreditFieldName);
                    SumUp(MyDORVOTRO_Tools.GetIntValue(CorrRows[0]["ParentID"].ToString()), ref Balances, DebitFieldName, CreditFieldName);
                }
            }
             
        }

        /// <summary>
        /// For each category row whose two account IDs are both positive, covers the children of
        /// the first parent against the children of the second. A row with either ID at 0 or below
        /// is skipped.
        /// </summary>
        private void ProcessAccountCategories(ref DataTable Balances, string DebitFieldName, string CreditFieldName)
        {
  
            if (Balances.Rows.Count == 0)
                return;
            if (WorkingDataTableForList[3].Rows.Count == 0)
                return;

            int Сounting_ParentID;
            int Reserve_ParentID;

            for (int a = 0; a <= WorkingDataTableForList[3].Rows.Count - 1; a++)
            {
                Сounting_ParentID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTableForList[3].Rows[a]["AccountsID1"].ToString());
                Reserve_ParentID =  MyDORVOTRO_Tools.GetIntValue(WorkingDataTableForList[3].Rows[a]["AccountsID2"].ToString()); 
                if (Сounting_ParentID > 0 && Reserve_ParentID > 0)
                {
                    AccountForCovering(Сounting_ParentID, Reserve_ParentID, DebitFieldName, CreditFieldName);
                }
            }
        }


        /// <summary>
        /// Each child of ParentID1 with a positive OA_DebitorCreditorID is matched against the
        /// children of ParentID2 that carry the same ID.
        /// </summary>
        private void AccountForCovering(int ParentID1, int ParentID2, string DebitFieldName, string CreditFieldName)
        {
            DataRow[] rows;
            int OA_DebitorCreditorID;

            rows = Balances.Select("[ParentID]='" + ParentID1.ToString() + "'");
            for (int a = 0; a <= rows.Length - 1; a++)
            {
                OA_DebitorCreditorID = MyDORVOTRO_Tools.GetIntValue(rows[a]["OA_DebitorCreditorID"].ToString());
                if (OA_DebitorCreditorID > 0)
                {
                    FindCorrAccountsForCovering(rows[a], OA_DebitorCreditorID, ParentID2, DebitFieldName, CreditFieldName);
                }
            }
        }


        /// <summary>
        /// The Select already requires equal IDs under ParentID2. Every match is covered against
        /// the same main row, so a second match sees the main row as the first covering left it.
        /// </summary>
        private void FindCorrAccountsForCovering(DataRow MainRows, int MainOA_DebitorCreditorID, int ParentID2, string DebitFieldName, string CreditFieldName)
        {
            DataRow[] rows;
            int OA_DebitorCreditorID;

            rows = Balances.Select("[ParentID]='" + ParentID2.ToString() + "' AND [OA_DebitorCreditorID]='" + MainOA_DebitorCreditorID.ToString() + "'");
            for (int a = 0; a <= rows.Length - 1; a++)
            {
                OA_DebitorCreditorID = MyDORVOTRO_Tools.GetIntValue(rows[a]["OA_DebitorCreditorID"].ToString());
                if (OA_DebitorCreditorID > 0)
                {
                    MakeCovering(MainRows, rows[a], DebitFieldName, CreditFieldName);
                }
            }
        }

        /// <summary>
        /// The row whose debit plus credit is larger absorbs the other. Its debit is reduced by the
        /// other's credit and its credit by the other's debit, then it is collapsed to one non-zero
        /// side, and the other row is zeroed. On a tie, the corresponding row absorbs. Example:
        /// main 100/0 against corresponding 0/30 leaves main 70/0. Same-side amounts add: main
        /// 100/0 against 40/0 becomes 100/-40, which collapses to 140/0.
        /// </summary>
        private void MakeCovering(DataRow MainRows, DataRow CorrRows, string DebitFieldName, string CreditFieldName)
        {
  
            if ((MyDORVOTRO_Tools.GetDoubleValue(MainRows[DebitFieldName].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(MainRows[CreditFieldName].ToString(), 8)) > (MyDORVOTRO_Tools.GetDoubleValue(CorrRows[DebitFieldName].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(CorrRows[CreditFieldName].ToString(), 8)))
            {
                MainRows[DebitFieldName] = Math.Round( (MyDORVOTRO_Tools.GetDoubleValue(MainRows[DebitFieldName].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(CorrRows[CreditFieldName].ToString(), 8)),8);
                MainRows[CreditFieldName] = Math.Round( (MyDORVOTRO_Tools.GetDoubleValue(MainRows[CreditFieldName].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(CorrRows[DebitFieldName].ToString(), 8)),8);

                if (MyDORVOTRO_Tools.GetDoubleValue(MainRows[DebitFieldName].ToString(), 8) > MyDORVOTRO_Tools.GetDoubleValue(MainRows[CreditFieldName].ToString(), 8))
                {
                    MainRows[DebitFieldName] =  Math.Round((MyDORVOTRO_Tools.GetDoubleValue(MainRows[DebitFieldName].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(MainRows[CreditFieldName].ToString(), 8)),8);
                    MainRows[CreditFieldName] = 0;
                } else
                {
                    MainRows[CreditFieldName] = Math.Round((MyDORVOTRO_Tools.GetDoubleValue(MainRows[CreditFieldName].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(MainRows[DebitFieldName].ToString(), 8)),8);
                    MainRows[DebitFieldName] = 0;
                }
                CorrRows[DebitFieldName] = 0;
                CorrRows[CreditFieldName] = 0;

            } else 
            {
                CorrRows[DebitFieldName] = Math.Round( (MyDORVOTRO_Tools.GetDoubleValue(CorrRows[DebitFieldName].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(MainRows[CreditFieldName].ToString(), 8)),8);
                CorrRows[CreditFieldName] = Math.Round( (MyDORVOTRO_Tools.GetDoubleValue(CorrRows[CreditFieldName].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(MainRows[DebitFieldName].ToString(), 8)),8);

                if (MyDORVOTRO_Tools.GetDoubleValue(CorrRows[DebitFieldName].ToString(), 8) > MyDORVOTRO_Tools.GetDoubleValue(CorrRows[CreditFieldName].ToString(), 8)) 
                {
                    CorrRows[DebitFieldName] = Math.Round( (MyDORVOTRO_Tools.GetDoubleValue(CorrRows[DebitFieldName].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(CorrRows[CreditFieldName].ToString(), 8)),8);
                    CorrRows[CreditFieldName] =0;
                } else 
                {
                  CorrRows[CreditFieldName] = Math.Round( (MyDORVOTRO_Tools.GetDoubleValue(CorrRows[CreditFieldName].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(CorrRows[DebitFieldName].ToString(), 8)),8);
                  CorrRows[DebitFieldName] = 0;
                }

                MainRows[DebitFieldName] = 0;
                MainRows[CreditFieldName] = 0;
                
            }

            // Both rows changed, so both parent chains are rolled up again after the covering.
            SumUp(MyDORVOTRO_Tools.GetIntValue(MainRows["ParentID"].ToString()), ref Balances, DebitFieldName, CreditFieldName);
            SumUp(MyDORVOTRO_Tools.GetIntValue(CorrRows["ParentID"].ToString()), ref Balances, DebitFieldName, CreditFieldName);
           
        }

        /// <summary>
        /// Compacts each side separately. A header is kept unless its group has a Sum row of
        /// exactly 0; a Sum row is kept when its balance is non-zero; Total is always kept; any
        /// other cell is kept when its balance is non-zero. Kept cells shift up to the write index
        /// SeekingNumber, and trailing rows after the lowest Total are deleted.
        /// </summary>
        private void RemoveZeroResults(ref DataTable ListDatatable)
        {
            DataRow[] rows;
            int SeekingNumber = 0;
            bool RecordExists;

            if (ListDatatable.Rows.Count == 0)
                return;

            for (int i = 0; i <= ListDatatable.Rows.Count - 1; i++)
            {
                
                RecordExists = false;
                // A blank Account1 marks a header or an empty cell. It is dropped only if a Sum
                // row with the same Comment1 and balance 0 exists. Example: a "Cash" group whose
                // Sum is 0 loses its header and its Sum row, and its zero-balance accounts fail
                // the last test.
                if (ListDatatable.Rows[i]["Account1"].ToString() == "")
                {
                    rows = ListDatatable.Select("[Account1]='Sum' AND [Balance1]=0 AND [Comment1]='" + ListDatatable.Rows[i]["Comment1"].ToString().Replace("'","''") + "'");
                    if (rows.Length == 0)
                        RecordExists = true;
                }
                else if (ListDatatable.Rows[i]["Account1"].ToString() == "Sum" && MyDORVOTRO_Tools.GetDoubleValue(ListDatatable.Rows[i]["Balance1"].ToString(),8) != 0)
                    RecordExists = true;
                else if (ListDatatable.Rows[i]["Account1"].ToString() == "Total")
                    RecordExists = true;
                else if (MyDORVOTRO_Tools.GetDoubleValue(ListDatatable.Rows[i]["Balance1"].ToString(),8) != 0)
                    RecordExists = true;

                if (RecordExists)
                {
                    // Copying is needed only once an earlier cell has been dropped. Until then,
                    // kept cells already sit at the write index.
                    if (i > SeekingNumber)
                    {
                        ListDatatable.Rows[SeekingNumber]["Account1"] = ListDatatable.Rows[i]["Account1"];
                        ListDatatable.Rows[SeekingNumber]["Comment1"] = ListDatatable.Rows[i]["Comment1"];
                        ListDatatable.Rows[SeekingNumber]["Balance1"] = ListDatatable.Rows[i]["Balance1"];
                    }
                    SeekingNumber++;
                }

                // A position at or behind the write point is cleared, since its entry has been
                // moved up or dropped.
                if (i >= SeekingNumber)
                {
                    ListDatatable.Rows[i]["Account1"] = "";
                    ListDatatable.Rows[i]["Comment1"] = "";
                    ListDatatable.Rows[i]["Balance1"] = DBNull.Value;
                }
            }

            // The right-hand pass uses its own write index, so the two sides shift independently
            // and rows no longer pair the cells they held before.
            SeekingNumber = 0;
            for (int i = 0; i <= ListDatatable.Rows.Count - 1; i++)
            {
                RecordExists = false;
                if (ListDatatable.Rows[i]["Account2"].ToString() == "")
                {
                    rows = ListDatatable.Select("[Account2]='Sum' AND [Balance2]=0 AND [Comment2]='" + ListDatatable.Rows[i]["Comment2"].ToString().Replace("'","''") + "'");
                    if (rows.Length == 0)
                        RecordExists = true;
                }
                else if (ListDatatable.Rows[i]["Account2"].ToString() == "Sum" && MyDORVOTRO_Tools.GetDoubleValue(ListDatatable.Rows[i]["Balance2"].ToString(),8) != 0)
                    RecordExists = true;
                else if (ListDatatable.Rows[i]["Account2"].ToString() == "Total")
                    RecordExists = true;
                else if (MyDORVOTRO_Tools.GetDoubleValue(ListDatatable.Rows[i]["Balance2"].ToString(),8) != 0)
                    RecordExists = true;

                if (RecordExists)
                {
                    if (i > SeekingNumber)
                    {
                        ListDatatable.Rows[SeekingNumber]["Account2"] = ListDatatable.Rows[i]["Account2"];
                        ListDatatable.Rows[SeekingNumber]["Comment2"] = ListDatatable.Rows[i]["Comment2"];
                        ListDatatable.Rows[SeekingNumber]["Balance2"] = ListDatatable.Rows[i]["Balance2"];
                    }
                    SeekingNumber++;
                }

                if (i >= SeekingNumber) 
                {
                    ListDatatable.Rows[i]["Account2"] = "";
                    ListDatatable.Rows[i]["Comment2"] = "";
                    ListDatatable.Rows[i]["Balance2"] = DBNull.Value;
                }
            }
            
            int r;

            // Walks up from the last row, deleting each row until one holds a left-hand Total,
            // which is kept, or a right-hand Total, which ends the method. Rows were added and
            // never accepted, so Delete removes them outright. Example: Totals compacted into rows
            // 5 and 7 of 10 lead to rows 10, 9 and 8 being deleted. With no Total on either side,
            // every row is deleted.
            r = ListDatatable.Rows.Count - 1;
            while (r >= 0)
            {
                if (ListDatatable.Rows[r]["Account1"].ToString() == "Total") 
                    break;
                else 
                    if (ListDatatable.Rows[r]["Account2"].ToString() == "Total") 
                        return;
                    else 
                        ListDatatable.Rows[r].Delete();
                r--;
            }

        }
    }
}
