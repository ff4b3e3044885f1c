/*
 * Builds a statement of one account's activity between a start and an end date: rows grouped by
 * the accounts on the other side of its entries, split into day, five-day, week, ten-day, month,
 * quarter or year blocks, each closed by a Sum row, plus Start and Total rows. GetDataTable and
 * ListFillData bind the database and allocate the single-element query arrays that ListRefresh
 * reuses for every period query. ListRefresh takes the opening and closing balances from Turnover,
 * loads the non-leaf account tree and, for split periods, the distinct transaction days, then
 * builds one grouped SQL query per block with getSQLStringByRange. AddParentsAndCalcSums appends
 * each block's rows with ancestor header rows, rolls amounts up to those headers and adds grand
 * totals through ref arguments. ListRefresh then sorts by SortType, writes running balances onto
 * the Sum rows and renumbers rows so that ParentID points at a row ID.
 */
using GalmeBex;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Linq;
using System.Text;

namespace OA_BusinessObject
{
    /// <summary>
    /// ComVisible(true) makes the class and its public members reachable from COM clients, so
    /// public field and method signatures here are also part of that surface.
    /// </summary>
    [ComVisible(true)]
    public class JournalOrder
    {
        /// <summary>
        /// The view name is also passed with TableName to IsTableReadable before every query; when
        /// that check fails, the query is replaced by a WHERE of 1=2, which no row meets, so the
        /// statement comes back empty rather than failing.
        /// </summary>
        public String ViewName = @"ViewOA_AccountStatementDetailed";
        public String TableName = @"OA_Entries";
        public String IDFieldName = @"OA_EntriesID";
        DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
        DataBase ActiveDatabase = new DataBase();
        /// <summary>
        /// The Turnover instance supplies the opening and closing balance row that ListRefresh
        /// reads by column name, such as "Start debit balance", "Debit balance" and "Type".
        /// </summary>
        Turnover MyTurnover = new Turnover();

        /// <summary>
        /// Set by ListRefresh: reset to 0 before each build, then read from the Type column of the
        /// turnover row once that row and some list rows exist. A value of 0 makes running balances
        /// debit minus credit; any other value makes them credit minus debit, with no stock
        /// balance.
        /// </summary>
        public int AccountType = 0;
        /// <summary>
        /// One-element arrays allocated by ListFillData and rewritten before every period query in
        /// ListRefresh, so a call to ListRefresh relies on ListFillData having run first on this
        /// instance.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private DataTable[] WorkingDataTableForList;
        /// <summary>
        /// Days that have transactions in the requested range, reloaded by LoadDistinctDates for
        /// every split-period build; a block with no day in this table is skipped without a query.
        /// </summary>
        private DataTable DistinctDates;
        private bool DistinctDatesLoaded;
        /// <summary>
        /// Non-leaf accounts (Leaf 0 or null) with their Level and ParentID, used to walk up from a
        /// parent ID to the root. The Loaded flag is false after a failed load, so a later caller
        /// retries instead of using stale data.
        /// </summary>
        private DataTable AccountsInfo;
        private bool AccountsInfoLoaded;
        private bool IsExternalDBTransaction;
        /// <summary>
        /// Both adapters are passed by ref to every ReadDataFromDatabase call, so the same adapter
        /// objects may be reused or replaced across queries of one build.
        /// </summary>
        private SqlDataAdapter DBSqlDataAdapter;
        private SqlCeDataAdapter DBCeSqlCeDataAdapter;
        /// <summary>
        /// Passed as it stands into the list query descriptor; no code in this class assigns it, so
        /// it keeps the default int value of 0.
        /// </summary>
        private int SELECT_TOP_RecordsCount;
        /// <summary>
        /// Convenience wrapper: creates a new table, fills it through ListFillData with the
        /// settings carried in pDPCC.Structure, and returns it. A failed build is not reported
        /// here; the caller gets whatever table the failed path left behind.
        /// </summary>
        public DataTable GetDataTable(DataBase pActiveDataBase, DPCC pDPCC,string Account="")
        {
            DataTable pDataTable = new DataTable();
            ListFillData(pActiveDataBase, ref pDataTable, pDPCC.Structure, Account);
            return pDataTable;
        }
        /// <summary>
        /// Binds the database, prepares the one-element query descriptor and then delegates to
        /// ListRefresh, returning its result. ListRefresh overwrites the descriptor's SQL and WHERE
        /// strings for each period, so the view name and empty strings set here only stand until
        /// the first period query.
        /// </summary>
        public Boolean ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, DPCCstruct pDPCCstruct, String Account = "")
        {
            ActiveDatabase = pActiveDataBase;

            // A fresh descriptor array on each call means settings from an earlier build, such as
            // a WHERE of 1=2 left after a failed read, do not carry over into the next one.
            MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableForList = new DataTable[1];
            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].ORDERBY_String = @"";
            MySaveDataToDatabaseForList[0].WHERE_String = @"";
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
            return ListRefresh(ref ListDataTable, Account, pDPCCstruct);
        }
        /// <summary>
        /// Returns the date at midnight of the most recent day that is startOfWeek, counting dt
        /// itself. With Monday as the start, a Wednesday gives diff 3 - 1 = 2 and goes back two
        /// days; a Sunday gives 0 - 1 = -1, raised to 6, and goes back six days to the Monday
        /// before.
        /// </summary>
        private DateTime StartOfWeek(DateTime dt, DayOfWeek startOfWeek)
        {
            // DayOfWeek is an enum with Sunday as 0 through Saturday as 6, so the difference falls
            // between -6 and 6 and one +7 correction is enough to make it 0 to 6.
            int diff = dt.DayOfWeek - startOfWeek;
            if (diff < 0)
            {
                diff += 7;
            }

            return dt.AddDays(-1 * diff).Date;
        }
        /// <summary>
        /// Filters a comma-separated ID list down to digits, commas, minus signs and spaces before
        /// it is pasted into an SQL IN list. For example "12, 7;x" becomes "12, 7". Null gives an
        /// empty string, and the callers check for empty lists before building an IN clause.
        /// </summary>
        private String SafeIDList(String IDs)
        {
            StringBuilder RetVal = new StringBuilder();
            if (IDs == null) return "";
            foreach (char Ch in IDs)
            {
                // Characters are dropped one by one rather than rejecting the whole string, so
                // "1a2" turns into the single number 12, not an error.
                if ((Ch >= '0' && Ch <= '9') || Ch == ',' || Ch == '-' || Ch == ' ')
                {
                    RetVal.Append(Ch);
                }
            }
            return RetVal.ToString();
        }
        /// <summary>
        /// Reads the account tree once into AccountsInfo. The flag is cleared first, so on any
        /// failed read AccountsInfoLoaded stays false and callers return early. The error is logged
        /// under the method name ListRefresh, which is where this load is usually reached from.
        /// </summary>
        private void LoadAccountsInfo()
        {
            AccountsInfoLoaded = false;
            DORVOTRO_Tools.SaveDataToDatabasestruct[] pMySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            DataTable[] pWorkingDataTable = new DataTable[1];
            String SQLString;
            // Only non-leaf accounts are kept because only they can appear as parents in the
            // ancestor walk; leaf accounts come from the period queries themselves.
            SQLString = @"SELECT OA_AccountsID,Account,Name,Level,ParentID FROM OA_Accounts WHERE Leaf=0 OR Leaf Is Null";

            pMySaveDataToDatabase[0].ORDERBY_String = @"";
            // When the view is not readable, SQL_SELECT_String is left unset and only the WHERE of
            // 1=2 is passed, so the read is expected to return no rows.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                pMySaveDataToDatabase[0].WHERE_String = @"1=2";
            }
            else
            {
                pMySaveDataToDatabase[0].SQL_SELECT_String = SQLString;
                pMySaveDataToDatabase[0].WHERE_String = @"";
            }
            // The -1 first argument and the same argument order are used by every read in this
            // class. This load passes the database's current transactions, while the period reads
            // in ListRefresh pass null in both transaction positions.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, pMySaveDataToDatabase, pWorkingDataTable, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, @"Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, @"ListRefresh", @"DORVOTRO_Accounting");
                return;
            }
            AccountsInfo = pWorkingDataTable[0];
            AccountsInfoLoaded = true;
        }
        /// <summary>
        /// Fills Ancestors with the chain of non-leaf accounts from ParentID up to the root,
        /// ordered by Level. For example, if account 12 (Level 2) has parent 3 (Level 1) and 3 has
        /// parent 0, the walk collects 12 and then 3, and the sort returns the rows as 3, 12.
        /// Because of the ref parameter, the caller's variable ends up holding the sorted copy.
        /// </summary>
        private void GetAncestorsByParentID(int ParentID, ref DataTable Ancestors)
        {
            Ancestors.Clear();
            if (ParentID < 1) return;
            if (!AccountsInfoLoaded)
            {
                LoadAccountsInfo();
            }
            if (!AccountsInfoLoaded)
            {
                return;
            }
            // The walk stops when a ParentID of 0 or less is reached, or at an ID missing from
            // AccountsInfo, for example a leaf account or one the read did not return.
            while (ParentID > 0)
            {
                // The ID is compared as a quoted value in a DataTable expression, so the integer
                // column is matched against its string form.
                DataRow[] DR = AccountsInfo.Select(@"OA_AccountsID ='" + ParentID.ToString() + "'");
                if (DR.Length <= 0) break;
                DataRow NewDR = Ancestors.NewRow();
                NewDR["OA_AccountsID"] = DR[0]["OA_AccountsID"];
                NewDR["Account"] = DR[0]["Account"];
                NewDR["Name"] = DR[0]["Name"];
                NewDR["Level"] = DR[0]["Level"];
                NewDR["ParentID"] = DR[0]["ParentID"];
                Ancestors.Rows.Add(NewDR);
                ParentID = Convert.ToInt32(DR[0]["ParentID"]);
            }
            // DataView.ToTable returns a new table in Level order, which puts the root first so
            // that header rows are added in AddParentsAndCalcSums from the top down.
            if (Ancestors.Rows.Count > 0)
            {
                DataView Dw = Ancestors.DefaultView;
                Dw.Sort = @"Level";
                Ancestors = Dw.ToTable();
            }
        }
        /// <summary>
        /// Loads the distinct transaction days in the requested range, used only to skip blocks
        /// with no activity. The range runs from the start date up to, but not including, the end
        /// date, both taken at midnight, and only transactions with Delay 0 count.
        /// </summary>
        private void LoadDistinctDates(DPCCstruct pDPCCstruct)
        {
            DistinctDatesLoaded = false;
            DateTime DiapazonStartDate = pDPCCstruct.DiapazonStartDate.Date;
            DateTime DiapazonEndDate = pDPCCstruct.DiapazonEndDate.Date;
            String SQLString;

            // DATEADD(dd, 0, DATEDIFF(dd, 0, x)) cuts the time off each transaction date, so
            // several entries on the same day collapse into one TDATE row.
            SQLString = @"SELECT DISTINCT DATEADD(dd, 0, DATEDIFF(dd, 0, BQ.[TransactionDate])) AS [TDATE] FROM OA_Transactions AS BQ";
            SQLString = SQLString + @" WHERE BQ.[Delay]=0 AND BQ.[TransactionDate]>='" + DiapazonStartDate.ToString("yyyy-MM-dd") + @"' AND BQ.[TransactionDate]<'" + DiapazonEndDate.ToString("yyyy-MM-dd") + @"'";


            DORVOTRO_Tools.SaveDataToDatabasestruct[] pMySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            DataTable[] pWorkingDataTable = new DataTable[1];
            pMySaveDataToDatabase[0].ORDERBY_String = @"";
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                pMySaveDataToDatabase[0].WHERE_String = @"1=2";
            }
            else
            {
                pMySaveDataToDatabase[0].SQL_SELECT_String = SQLString;
                pMySaveDataToDatabase[0].WHERE_String = @"";
            }
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, pMySaveDataToDatabase, pWorkingDataTable, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, @"Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, @"ListRefresh", @"DORVOTRO_Accounting");
                return;
            }
            DistinctDates = pWorkingDataTable[0];
            DistinctDatesLoaded = true;
        }
        /// <summary>
        /// Builds the statement for Account into ListDataTable, returning false when the turnover
        /// read, the account tree, the distinct-days load or both tries of a period read fail. With
        /// an empty Account, no period rows are made and the method returns true with an empty
        /// table. The ref parameter is replaced by CreateTable and again by the final sort, so the
        /// caller must use the table handed back, not a reference kept from before the call.
        /// </summary>
        public Boolean ListRefresh(ref DataTable ListDataTable, String Account, DPCCstruct pDPCCstruct)
        {
            DataTable OToper = new DataTable();
            DPCCstruct CalculationDPCCstruct;
            DataRow NewDR;
            DataRow[] DRS;
            String JournalOrderBQParent = "";
            int i;
            int j;
            double TotalSumDebitAmount = 0;
            double TotalSumCreditAmount = 0;
            double TotalSumDebitEquivalent = 0;
            double TotalSumCreditEquivalent = 0;
            double TotalSumDebitEquivalent2 = 0;
            double TotalSumCreditEquivalent2 = 0;
            double TotalSumDebitStock = 0;
            double TotalSumCreditStock = 0;


            double CalculationSumDebitAmount = 0;
            double CalculationSumDebitEquivalent = 0;
            double CalculationSumDebitEquivalent2 = 0;
            double CalculationSumDebitStock = 0;


            // The turnover lookup is asked for one dated result as of the range start, including
            // zero results, so row 0 of OToper supplies both the opening balances and the closing
            // balances used by the Start and Total rows.
            CalculationDPCCstruct = pDPCCstruct;
            CalculationDPCCstruct.Date = CalculationDPCCstruct.DiapazonStartDate;
            CalculationDPCCstruct.ShowDiapazon = false;
            CalculationDPCCstruct.ShowDate = true;
            CalculationDPCCstruct.ShowZeroResults = true;

            // The account is matched in the Turnover WHERE with single quotes doubled, so an
            // account code such as 60'1 is sent as N'60''1'.
            if (!MyTurnover.ListFillData(ActiveDatabase, ref OToper, CalculationDPCCstruct, 0, "WHERE [ViewTurnover].[Account]=N'" + Account.Replace("'", "''") + "'"))
            {
                return false;
            }
            // Reset here so a failed or empty build leaves the debit-side default of 0 rather than
            // the type from an earlier call.
            AccountType = 0;
            if (!String.IsNullOrEmpty(Account))
            {
                // When the turnover row lists ParentIDs, the period queries select entries of
                // every account whose parent is in that list, instead of matching the account code
                // exactly. The list goes through SafeIDList before it is pasted into the subquery.
                if (OToper.Rows.Count > 0 && OToper.Rows[0]["ParentIDs"].ToString().Trim() != @"")
                {
                    JournalOrderBQParent =
                        @"(BQ.[OA_AccountsID] IN "
                            + @"(SELECT [OA_AccountsID] FROM [OA_Accounts] WHERE [ParentID] IN("
                                + SafeIDList(OToper.Rows[0]["ParentIDs"].ToString())
                                + @")))";

                }
            }


            // CreateTable replaces ListDataTable with a new empty table, so nothing the caller
            // passed in survives into the result.
            CreateTable(ref ListDataTable);
            int Rlevel;
            DateTime RangeStartDate = DateTime.MinValue;
            DateTime RangeEndDate = DateTime.MinValue;
            String CurrentWHERE;

            String PresenException;
            String DiapazonSplitPeriod;
            DateTime CrossCurrDateStart;
            DateTime CrossCurrDateEnd;
            String SQLString;
            DataTable OAccountType;
            DataView DV;
            DataRow SrDR;

            if (string.IsNullOrEmpty(Account) == false)
            {
                // The tree is reloaded on every build with an account, so changes to accounts made
                // between builds are picked up.
                LoadAccountsInfo();
                if (!AccountsInfoLoaded)
                {
                    return false;
                }


                // The stored SQL text of the detailed statement view is read from OA_Views.
                // Despite the variable name, it is used as the whole inner query BQ in
                // getSQLStringByRange, not as a WHERE clause.
                CurrentWHERE = MyDORVOTRO_Tools.GetValue(@"ViewDeclaration", @"OA_Views", @"ViewName='ViewOA_AccountStatementDetailed'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, (int)ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

                // The switches below compare the enum's name as text. A value matching none of the
                // case names leaves both switches doing nothing, so only the Total and Start logic
                // runs, and with no period rows none of those rows are added.
                DiapazonSplitPeriod = pDPCCstruct.DiapazonSplitPeriod.ToString();
                OAccountType = new DataTable();
                OAccountType.Columns.Add(@"OA_AccountsID", typeof(int));
                OAccountType.Columns.Add(@"Account", typeof(string));
                OAccountType.Columns.Add(@"Name", typeof(string));
                OAccountType.Columns.Add(@"Level", typeof(int));
                OAccountType.Columns.Add(@"ParentID", typeof(int));
                OAccountType.Columns.Add(@"Category", typeof(int));

                // The first switch only prepares data. None builds its single query here, and
                // every other period loads the distinct days and stops with false if that load
                // failed.
                switch (DiapazonSplitPeriod)
                {
                    case @"None":
                        RangeStartDate = pDPCCstruct.DiapazonStartDate.Date;
                        RangeEndDate = pDPCCstruct.DiapazonEndDate.Date;
                        SQLString = getSQLStringByRange(RangeStartDate, RangeEndDate, Account, pDPCCstruct, JournalOrderBQParent, CurrentWHERE);
                        // For None, the whole requested range is one block, from the start date up
                        // to the end date exclusive, with the range label left empty.
                        MySaveDataToDatabaseForList[0].ORDERBY_String = @"";
                        if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
                        {
                            MySaveDataToDatabaseForList[0].WHERE_String = @"1=2";
                        }
                        else
                        {
                            MySaveDataToDatabaseForList[0].SQL_SELECT_String = SQLString;
                            MySaveDataToDatabaseForList[0].WHERE_String = @"";
                        }
                        break;
                    case @"Day":
                        LoadDistinctDates(pDPCCstruct);
                        if (!DistinctDatesLoaded)
                        {
                            return false;
                        }
                        break;
                    case @"FiveDay":
                        LoadDistinctDates(pDPCCstruct);
                        if (!DistinctDatesLoaded)
                        {
                            return false;
                        }
                        break;
                    case @"Week":
                        LoadDistinctDates(pDPCCstruct);
                        if (!DistinctDatesLoaded)
                        {
                            return false;
                        }
                        break;
                    case @"TenDay":
                        LoadDistinctDates(pDPCCstruct);
                        if (!DistinctDatesLoaded)
                        {
                            return false;
                        }
                        break;
                    case @"Month":
                        LoadDistinctDates(pDPCCstruct);
                        if (!DistinctDatesLoaded)
                        {
                            return false;
                        }
                        break;
                    case @"Quarter":
                        LoadDistinctDates(pDPCCstruct);
                        if (!DistinctDatesLoaded)
                        {
                            return false;
                        }
                        break;
                    case @"Year":
                        LoadDistinctDates(pDPCCstruct);
                        if (!DistinctDatesLoaded)
                        {
                            return false;
                        }
                        break;
                }
                PresenException = @"";
                // The second switch runs the queries. Each split case first returns false when no
                // day has transactions, so an empty range gives false for split periods but true
                // for None.
                switch (DiapazonSplitPeriod)
                {
                    case @"None":
                        // On a failed read the error is logged, then a second read is made with a
                        // WHERE of 1=2, which no row meets. Only if that also fails does the
                        // method return false; otherwise AddParentsAndCalcSums runs on whatever
                        // table the second read produced.
                        if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, null, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, null, ActiveDatabase.CommandTimeout))
                        {
                            ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, @"Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, @"ListRefresh", @"DORVOTRO_Accounting");
                            MySaveDataToDatabaseForList[0].WHERE_String = @"1=2";
                            MySaveDataToDatabaseForList[0].ORDERBY_String = @"";
                            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, null, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, null, ActiveDatabase.CommandTimeout))
                            {
                                return false;
                            }
                        }
                        AddParentsAndCalcSums(ref ListDataTable, WorkingDataTableForList[0], RangeStartDate, RangeEndDate, PresenException, ref TotalSumDebitAmount, ref TotalSumCreditAmount, ref TotalSumDebitEquivalent, ref TotalSumCreditEquivalent, ref TotalSumDebitEquivalent2, ref TotalSumCreditEquivalent2, ref TotalSumDebitStock, ref TotalSumCreditStock);
                        break;
                    case @"Day":
                        // An empty DistinctDates means no transactions in the range, and the build
                        // stops with false before any query runs.
                        if (DistinctDates.Rows.Count == 0)
                        {
                            return false;
                        }
                        RangeStartDate = pDPCCstruct.DiapazonStartDate.Date;
                        RangeEndDate = pDPCCstruct.DiapazonEndDate.Date;
                        // One block per day that has transactions. Each block runs from that day
                        // up to the next midnight, and its label is the day in dd.MM.yyyy form.
                        // Days without entries are never queried.
                        for (j = 0; j < DistinctDates.Rows.Count; j++)
                        {
                            RangeStartDate = Convert.ToDateTime(DistinctDates.Rows[j][@"TDATE"]);
                            SQLString = getSQLStringByRange(RangeStartDate, RangeStartDate.AddDays(1), Account, pDPCCstruct, JournalOrderBQParent, CurrentWHERE);
                            MySaveDataToDatabaseForList[0].ORDERBY_String = @"";
                            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
                            {
                                MySaveDataToDatabaseForList[0].WHERE_String = @"1=2";
                            }
                            else
                            {
                                MySaveDataToDatabaseForList[0].SQL_SELECT_String = SQLString;
                                MySaveDataToDatabaseForList[0].WHERE_String = @"";
                            }
                            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, null, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, null, ActiveDatabase.CommandTimeout))
                            {
                                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, @"Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, @"ListRefresh", @"DORVOTRO_Accounting");
                                MySaveDataToDatabaseForList[0].WHERE_String = @"1=2";
                                MySaveDataToDatabaseForList[0].ORDERBY_String = @"";
                                if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, null, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, null, ActiveDatabase.CommandTimeout))
                                {
                                    return false;
                                }
                            }
                            AddParentsAndCalcSums(ref ListDataTable, WorkingDataTableForList[0], RangeStartDate, RangeStartDate.AddDays(1), RangeStartDate.ToString("dd.MM.yyyy"), ref TotalSumDebitAmount, ref TotalSumCreditAmount, ref TotalSumDebitEquivalent, ref TotalSumCreditEquivalent, ref TotalSumDebitEquivalent2, ref TotalSumCreditEquivalent2, ref TotalSumDebitStock, ref TotalSumCreditStock);
                        }
                        break;
                    case @"FiveDay":
                        if (DistinctDates.Rows.Count == 0)
                        {
                            return false;
                        }
                        // Aligns the start to a five-day block inside the month: day 17 gives 17 /
                        // 5 = 3 with remainder 2, so the block starts on day 3 * 5 + 1 = 16. Day
                        // 15 gives 3 with remainder 0, lowered to 2, so the block starts on day
                        // 11, keeping day 15 in the block of days 11 to 15.
                        RangeStartDate = pDPCCstruct.DiapazonStartDate.Date;
                        Rlevel = RangeStartDate.Day / 5;
                        i = RangeStartDate.Day % 5;
                        if (i == 0)
                        {
                            Rlevel = Rlevel - 1;
                        }
                        RangeStartDate = new DateTime(RangeStartDate.Year, RangeStartDate.Month, (Rlevel * 5) + 1);

                        RangeEndDate = pDPCCstruct.DiapazonEndDate.Date;

                        CrossCurrDateStart = RangeStartDate;
                        // Every split case uses the same loop: compute the block end from the
                        // aligned start, clip both ends to the requested range, query only if some
                        // transaction day falls in the block, and stop once the clipped end
                        // reaches the range end.
                        while (true)
                        {
                            CrossCurrDateEnd = RangeStartDate.AddDays(5);

                            // Only the first block can start before the requested start, because
                            // alignment moved it back. Here it is raised to the real start, so
                            // entries before the range never enter the first block.
                            if (CrossCurrDateStart < pDPCCstruct.DiapazonStartDate.Date)
                            {
                                CrossCurrDateStart = pDPCCstruct.DiapazonStartDate.Date;
                            }


                            if (CrossCurrDateEnd > RangeEndDate)
                            {
                                CrossCurrDateEnd = RangeEndDate;
                            }


                            // DataTable expressions take date literals between # signs in
                            // month/day/year order, which is why this filter uses MM/dd/yyyy while
                            // the SQL text uses yyyy-MM-dd.
                            DRS = DistinctDates.Select(@"[TDATE]>=#" + CrossCurrDateStart.ToString("MM/dd/yyyy") + @"# AND [TDATE]<#" + CrossCurrDateEnd.ToString("MM/dd/yyyy") + @"#");
                            if (DRS.Length > 0)
                            {
                                SQLString = getSQLStringByRange(CrossCurrDateStart, CrossCurrDateEnd, Account, pDPCCstruct, JournalOrderBQParent, CurrentWHERE);
                                MySaveDataToDatabaseForList[0].ORDERBY_String = @"";
                                if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
                                {
                                    MySaveDataToDatabaseForList[0].WHERE_String = @"1=2";
                                }
                                else
                                {
                                    MySaveDataToDatabaseForList[0].SQL_SELECT_String = SQLString;
                                    MySaveDataToDatabaseForList[0].WHERE_String = @"";
                                }
                                if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, null, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, null, ActiveDatabase.CommandTimeout))
                                {
                                    ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, @"Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, @"ListRefresh", @"DORVOTRO_Accounting");
                                    MySaveDataToDatabaseForList[0].WHERE_String = @"1=2";
                                    MySaveDataToDatabaseForList[0].ORDERBY_String = @"";
                                    if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, null, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, null, ActiveDatabase.CommandTimeout))
                                    {
                                        return false;
                                    }
                                }
                                // The block label shows the clipped start and end, the end being
                                // the first day not included. A five-day block starting on day 16
                                // shows 16 and 21 of that month.
                                PresenException = CrossCurrDateStart.ToString("dd.MM.yyyy") + @" - " + CrossCurrDateEnd.ToString("dd.MM.yyyy");
                                AddParentsAndCalcSums(ref ListDataTable, WorkingDataTableForList[0], CrossCurrDateStart, CrossCurrDateEnd, PresenException, ref TotalSumDebitAmount, ref TotalSumCreditAmount, ref TotalSumDebitEquivalent, ref TotalSumCreditEquivalent, ref TotalSumDebitEquivalent2, ref TotalSumCreditEquivalent2, ref TotalSumDebitStock, ref TotalSumCreditStock);

                            }
                            // Because the end was clipped to RangeEndDate, the loop ends on the
                            // block that contains the last day of the range, even if that block is
                            // shorter than five days.
                            if (CrossCurrDateEnd >= RangeEndDate)
                            {
                                break;
                            }
                            // Advancing by five days from the aligned start continues across month
                            // ends without realigning, so after a month's last block the next
                            // block starts from the date five days on, not from day 1.
                            RangeStartDate = RangeStartDate.AddDays(5);
                            CrossCurrDateStart = RangeStartDate;
                        }
                        break;
                    case @"Week":
                        if (DistinctDates.Rows.Count == 0)
                        {
                            return false;
                        }
                        RangeStartDate = pDPCCstruct.DiapazonStartDate.Date;
                        // Weeks are aligned to Monday, and each block covers seven days from that
                        // Monday, clipped to the range at both ends.
                        RangeStartDate = StartOfWeek(RangeStartDate, DayOfWeek.Monday);

                        RangeEndDate = pDPCCstruct.DiapazonEndDate.Date;
                        CrossCurrDateStart = RangeStartDate;
                        while (true)
                        {
                            CrossCurrDateEnd = RangeStartDate.AddDays(7);

                            if (CrossCurrDateStart < pDPCCstruct.DiapazonStartDate.Date)
                            {
                                CrossCurrDateStart = pDPCCstruct.DiapazonStartDate.Date;
                            }


                            if (CrossCurrDateEnd > RangeEndDate)
                            {
                                CrossCurrDateEnd = RangeEndDate;
                            }


                            DRS = DistinctDates.Select(@"[TDATE]>=#" + CrossCurrDateStart.ToString("MM/dd/yyyy") + @"# AND [TDATE]<#" + CrossCurrDateEnd.ToString("MM/dd/yyyy") + @"#");
                            if (DRS.Length > 0)
                            {
                                SQLString = getSQLStringByRange(CrossCurrDateStart, CrossCurrDateEnd, Account, pDPCCstruct, JournalOrderBQParent, CurrentWHERE);
                                MySaveDataToDatabaseForList[0].ORDERBY_String = @"";
                                if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
                                {
                                    MySaveDataToDatabaseForList[0].WHERE_String = @"1=2";
                                }
                                else
                                {
                                    MySaveDataToDatabaseForList[0].SQL_SELECT_String = SQLString;
                                    MySaveDataToDatabaseForList[0].WHERE_String = @"";
                                }
                                if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, null, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, null, ActiveDatabase.CommandTimeout))
                                {
                                    ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, @"Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, @"ListRefresh", @"DORVOTRO_Accounting");
                                    MySaveDataToDatabaseForList[0].WHERE_String = @"1=2";
                                    MySaveDataToDatabaseForList[0].ORDERBY_String = @"";
                                    if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, null, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, null, ActiveDatabase.CommandTimeout))
                                    {
                                        return false;
                                    }
                                }
                                PresenException = CrossCurrDateStart.ToString("dd.MM.yyyy") + @" - " + CrossCurrDateEnd.ToString("dd.MM.yyyy");
                                AddParentsAndCalcSums(ref ListDataTable, WorkingDataTableForList[0], CrossCurrDateStart, CrossCurrDateEnd, PresenException, ref TotalSumDebitAmount, ref TotalSumCreditAmount, ref TotalSumDebitEquivalent, ref TotalSumCreditEquivalent, ref TotalSumDebitEquivalent2, ref TotalSumCreditEquivalent2, ref TotalSumDebitStock, ref TotalSumCreditStock);

                            }
                            if (CrossCurrDateEnd >= RangeEndDate)
                            {
                                break;
                            }
                            RangeStartDate = RangeStartDate.AddDays(7);
                            CrossCurrDateStart = RangeStartDate;
                        }
                        break;
                    case @"TenDay":
                        if (DistinctDates.Rows.Count == 0)
                        {
                            return false;
                        }
                        // Same alignment as the five-day case with blocks of ten days: day 20
                        // gives 2 with remainder 0, lowered to 1, so the block starts on day 11;
                        // day 25 starts its block on day 21.
                        RangeStartDate = pDPCCstruct.DiapazonStartDate.Date;
                        Rlevel = RangeStartDate.Day / 10;
                        i = RangeStartDate.Day % 10;
                        if (i == 0)
                        {
                            Rlevel = Rlevel - 1;
                        }
                        RangeStartDate = new DateTime(RangeStartDate.Year, RangeStartDate.Month, (Rlevel * 10) + 1);

                        RangeEndDate = pDPCCstruct.DiapazonEndDate.Date;
                        CrossCurrDateStart = RangeStartDate;
                        while (true)
                        {
                            CrossCurrDateEnd = RangeStartDate.AddDays(10);

                            if (CrossCurrDateStart < pDPCCstruct.DiapazonStartDate.Date)
                            {
                                CrossCurrDateStart = pDPCCstruct.DiapazonStartDate.Date;
                            }


                            if (CrossCurrDateEnd > RangeEndDate)
                            {
                                CrossCurrDateEnd = RangeEndDate;
                            }


                            DRS = DistinctDates.Select(@"[TDATE]>=#" + CrossCurrDateStart.ToString("MM/dd/yyyy") + @"# AND [TDATE]<#" + CrossCurrDateEnd.ToString("MM/dd/yyyy") + @"#");
                            if (DRS.Length > 0)
                            {
                                SQLString = getSQLStringByRange(CrossCurrDateStart, CrossCurrDateEnd, Account, pDPCCstruct, JournalOrderBQParent, CurrentWHERE);
                                MySaveDataToDatabaseForList[0].ORDERBY_String = @"";
                                if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
                                {
                                    MySaveDataToDatabaseForList[0].WHERE_String = @"1=2";
                                }
                                else
                                {
                                    MySaveDataToDatabaseForList[0].SQL_SELECT_String = SQLString;
                                    MySaveDataToDatabaseForList[0].WHERE_String = @"";
                                }
                                if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, null, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, null, ActiveDatabase.CommandTimeout))
                                {
                                    ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, @"Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, @"ListRefresh", @"DORVOTRO_Accounting");
                                    MySaveDataToDatabaseForList[0].WHERE_String = @"1=2";
                                    MySaveDataToDatabaseForList[0].ORDERBY_String = @"";
                                    if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, null, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, null, ActiveDatabase.CommandTimeout))
                                    {
                                        return false;
                                    }
                                }
                                PresenException = CrossCurrDateStart.ToString("dd.MM.yyyy") + @" - " + CrossCurrDateEnd.ToString("dd.MM.yyyy");
                                AddParentsAndCalcSums(ref ListDataTable, WorkingDataTableForList[0], CrossCurrDateStart, CrossCurrDateEnd, PresenException, ref TotalSumDebitAmount, ref TotalSumCreditAmount, ref TotalSumDebitEquivalent, ref TotalSumCreditEquivalent, ref TotalSumDebitEquivalent2, ref TotalSumCreditEquivalent2, ref TotalSumDebitStock, ref TotalSumCreditStock);

                            }
                            if (CrossCurrDateEnd >= RangeEndDate)
                            {
                                break;
                            }
                            RangeStartDate = RangeStartDate.AddDays(10);
                            CrossCurrDateStart = RangeStartDate;
                        }
                        break;
                    case @"Month":
                        if (DistinctDates.Rows.Count == 0)
                        {
                            return false;
                        }
                        RangeStartDate = pDPCCstruct.DiapazonStartDate.Date;
                        // Month blocks start on day 1 of the start month and end on day 1 of the
                        // next month, clipped to the requested range.
                        RangeStartDate = new DateTime(RangeStartDate.Year, RangeStartDate.Month, 1);
                        RangeEndDate = pDPCCstruct.DiapazonEndDate.Date;
                        CrossCurrDateStart = RangeStartDate;
                        while (true)
                        {
                            CrossCurrDateEnd = RangeStartDate.AddMonths(1);

                            if (CrossCurrDateStart < pDPCCstruct.DiapazonStartDate.Date)
                            {
                                CrossCurrDateStart = pDPCCstruct.DiapazonStartDate.Date;
                            }


                            if (CrossCurrDateEnd > RangeEndDate)
                            {
                                CrossCurrDateEnd = RangeEndDate;
                            }


                            DRS = DistinctDates.Select(@"[TDATE]>=#" + CrossCurrDateStart.ToString("MM/dd/yyyy") + @"# AND [TDATE]<#" + CrossCurrDateEnd.ToString("MM/dd/yyyy") + @"#");
                            if (DRS.Length > 0)
                            {
                                SQLString = getSQLStringByRange(CrossCurrDateStart, CrossCurrDateEnd, Account, pDPCCstruct, JournalOrderBQParent, CurrentWHERE);
                                MySaveDataToDatabaseForList[0].ORDERBY_String = @"";
                                if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
                                {
                                    MySaveDataToDatabaseForList[0].WHERE_String = @"1=2";
                                }
                                else
                                {
                                    MySaveDataToDatabaseForList[0].SQL_SELECT_String = SQLString;
                                    MySaveDataToDatabaseForList[0].WHERE_String = @"";
                                }
                                if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, null, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, null, ActiveDatabase.CommandTimeout))
                                {
                                    ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, @"Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, @"ListRefresh", @"DORVOTRO_Accounting");
                                    MySaveDataToDatabaseForList[0].WHERE_String = @"1=2";
                                    MySaveDataToDatabaseForList[0].ORDERBY_String = @"";
                                    if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, null, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, null, ActiveDatabase.CommandTimeout))
                                    {
                                        return false;
                                    }
                                }
                                PresenException = CrossCurrDateStart.ToString("dd.MM.yyyy") + @" - " + CrossCurrDateEnd.ToString("dd.MM.yyyy");
                                AddParentsAndCalcSums(ref ListDataTable, WorkingDataTableForList[0], CrossCurrDateStart, CrossCurrDateEnd, PresenException, ref TotalSumDebitAmount, ref TotalSumCreditAmount, ref TotalSumDebitEquivalent, ref TotalSumCreditEquivalent, ref TotalSumDebitEquivalent2, ref TotalSumCreditEquivalent2, ref TotalSumDebitStock, ref TotalSumCreditStock);

                            }
                            if (CrossCurrDateEnd >= RangeEndDate)
                            {
                                break;
                            }
                            RangeStartDate = RangeStartDate.AddMonths(1);
                            CrossCurrDateStart = RangeStartDate;
                        }
                        break;
                    case @"Quarter":
                        if (DistinctDates.Rows.Count == 0)
                        {
                            return false;
                        }
                        RangeStartDate = pDPCCstruct.DiapazonStartDate.Date;
                        // The start month is mapped to the first month of its calendar quarter (1,
                        // 4, 7 or 10): month 5 gives month 4, day 1. Each block then spans three
                        // months.
                        if (RangeStartDate.Month < 4)
                        {
                            RangeStartDate = new DateTime(RangeStartDate.Year, 1, 1);
                        }
                        else if (RangeStartDate.Month < 7)
                        {
                            RangeStartDate = new DateTime(RangeStartDate.Year, 4, 1);
                        }
                        else if (RangeStartDate.Month < 10)
                        {
                            RangeStartDate = new DateTime(RangeStartDate.Year, 7, 1);
                        }
                        else
                        {
                            RangeStartDate = new DateTime(RangeStartDate.Year, 10, 1);
                        }
                        RangeEndDate = pDPCCstruct.DiapazonEndDate.Date;
                        CrossCurrDateStart = RangeStartDate;
                        while (true)
                        {
                            CrossCurrDateEnd = RangeStartDate.AddMonths(3);

                            if (CrossCurrDateStart < pDPCCstruct.DiapazonStartDate.Date)
                            {
                                CrossCurrDateStart = pDPCCstruct.DiapazonStartDate.Date;
                            }


                            if (CrossCurrDateEnd > RangeEndDate)
                            {
                                CrossCurrDateEnd = RangeEndDate;
                            }


                            DRS = DistinctDates.Select(@"[TDATE]>=#" + CrossCurrDateStart.ToString("MM/dd/yyyy") + @"# AND [TDATE]<#" + CrossCurrDateEnd.ToString("MM/dd/yyyy") + @"#");
                            if (DRS.Length > 0)
                            {
                                SQLString = getSQLStringByRange(CrossCurrDateStart, CrossCurrDateEnd, Account, pDPCCstruct, JournalOrderBQParent, CurrentWHERE);
                                MySaveDataToDatabaseForList[0].ORDERBY_String = @"";
                                if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
                                {
                                    MySaveDataToDatabaseForList[0].WHERE_String = @"1=2";
                                }
                                else
                                {
                                    MySaveDataToDatabaseForList[0].SQL_SELECT_String = SQLString;
                                    MySaveDataToDatabaseForList[0].WHERE_String = @"";
                                }
                                if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, null, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, null, ActiveDatabase.CommandTimeout))
                                {
                                    ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, @"Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, @"ListRefresh", @"DORVOTRO_Accounting");
                                    MySaveDataToDatabaseForList[0].WHERE_String = @"1=2";
                                    MySaveDataToDatabaseForList[0].ORDERBY_String = @"";
                                    if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, null, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, null, ActiveDatabase.CommandTimeout))
                                    {
                                        return false;
                                    }
                                }
                                PresenException = CrossCurrDateStart.ToString("dd.MM.yyyy") + @" - " + CrossCurrDateEnd.ToString("dd.MM.yyyy");
                                AddParentsAndCalcSums(ref ListDataTable, WorkingDataTableForList[0], CrossCurrDateStart, CrossCurrDateEnd, PresenException, ref TotalSumDebitAmount, ref TotalSumCreditAmount, ref TotalSumDebitEquivalent, ref TotalSumCreditEquivalent, ref TotalSumDebitEquivalent2, ref TotalSumCreditEquivalent2, ref TotalSumDebitStock, ref TotalSumCreditStock);

                            }
                            if (CrossCurrDateEnd >= RangeEndDate)
                            {
                                break;
                            }
                            RangeStartDate = RangeStartDate.AddMonths(3);
                            CrossCurrDateStart = RangeStartDate;
                        }
                        break;
                    case @"Year":
                        if (DistinctDates.Rows.Count == 0)
                        {
                            return false;
                        }
                        RangeStartDate = pDPCCstruct.DiapazonStartDate.Date;
                        // Year blocks start on the first day of January of the start year and span
                        // one calendar year each, clipped to the range.
                        RangeStartDate = new DateTime(RangeStartDate.Year, 1, 1);
                        RangeEndDate = pDPCCstruct.DiapazonEndDate.Date;
                        CrossCurrDateStart = RangeStartDate;
                        while (true)
                        {
                            CrossCurrDateEnd = RangeStartDate.AddYears(1);

                            if (CrossCurrDateStart < pDPCCstruct.DiapazonStartDate.Date)
                            {
                                CrossCurrDateStart = pDPCCstruct.DiapazonStartDate.Date;
                            }


                            if (CrossCurrDateEnd > RangeEndDate)
                            {
                                CrossCurrDateEnd = RangeEndDate;
                            }


                            DRS = DistinctDates.Select(@"[TDATE]>=#" + CrossCurrDateStart.ToString("MM/dd/yyyy") + @"# AND [TDATE]<#" + CrossCurrDateEnd.ToString("MM/dd/yyyy") + @"#");
                            if (DRS.Length > 0)
                            {
                                SQLString = getSQLStringByRange(CrossCurrDateStart, CrossCurrDateEnd, Account, pDPCCstruct, JournalOrderBQParent, CurrentWHERE);
                                MySaveDataToDatabaseForList[0].ORDERBY_String = @"";
                                if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
                                {
                                    MySaveDataToDatabaseForList[0].WHERE_String = @"1=2";
                                }
                                else
                                {
                                    MySaveDataToDatabaseForList[0].SQL_SELECT_String = SQLString;
                                    MySaveDataToDatabaseForList[0].WHERE_String = @"";
                                }
                                if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, null, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, null, ActiveDatabase.CommandTimeout))
                                {
                                    ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, @"Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, @"ListRefresh", @"DORVOTRO_Accounting");
                                    MySaveDataToDatabaseForList[0].WHERE_String = @"1=2";
                                    MySaveDataToDatabaseForList[0].ORDERBY_String = @"";
                                    if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, null, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, null, ActiveDatabase.CommandTimeout))
                                    {
                                        return false;
                                    }
                                }
                                PresenException = CrossCurrDateStart.ToString("dd.MM.yyyy") + @" - " + CrossCurrDateEnd.ToString("dd.MM.yyyy");
                                AddParentsAndCalcSums(ref ListDataTable, WorkingDataTableForList[0], CrossCurrDateStart, CrossCurrDateEnd, PresenException, ref TotalSumDebitAmount, ref TotalSumCreditAmount, ref TotalSumDebitEquivalent, ref TotalSumCreditEquivalent, ref TotalSumDebitEquivalent2, ref TotalSumCreditEquivalent2, ref TotalSumDebitStock, ref TotalSumCreditStock);

                            }
                            if (CrossCurrDateEnd >= RangeEndDate)
                            {
                                break;
                            }
                            RangeStartDate = RangeStartDate.AddYears(1);
                            CrossCurrDateStart = RangeStartDate;
                        }
                        break;
                }
                // The Total row is added only when some period produced rows. It carries the grand
                // debit and credit sums collected through the ref totals, and the closing balances
                // from the turnover row, labelled with the end date.
                if (ListDataTable.Rows.Count > 0)
                {
                    NewDR = ListDataTable.NewRow();
                    NewDR[@"Range"] = pDPCCstruct.DiapazonEndDate.Date.ToString("dd.MM.yyyy");
                    NewDR[@"Correspondent account"] = @"Total";
                    NewDR[@"Debit amount"] = TotalSumDebitAmount;
                    NewDR[@"Credit amount"] = TotalSumCreditAmount;
                    NewDR[@"Debit equivalent"] = TotalSumDebitEquivalent;
                    NewDR[@"Credit equivalent"] = TotalSumCreditEquivalent;
                    NewDR[@"Debit equivalent2"] = TotalSumDebitEquivalent2;
                    NewDR[@"Credit equivalent2"] = TotalSumCreditEquivalent2;
                    NewDR[@"Debit stock"] = TotalSumDebitStock;
                    NewDR[@"Credit stock"] = TotalSumCreditStock;

                    NewDR[@"Debit balance"] = OToper.Rows[0][@"Debit balance"];
                    NewDR[@"Credit balance"] = OToper.Rows[0][@"Credit balance"];
                    NewDR[@"Debit equivalent balance"] = OToper.Rows[0][@"Debit equivalent"];
                    NewDR[@"Credit equivalent balance"] = OToper.Rows[0][@"Credit equivalent"];
                    NewDR[@"Debit equivalent2 balance"] = OToper.Rows[0][@"Debit equivalent2"];
                    NewDR[@"Credit equivalent2 balance"] = OToper.Rows[0][@"Credit equivalent2"];
                    NewDR[@"Stock balance"] = OToper.Rows[0][@"Stock balance"];
                    NewDR[@"Level"] = 0;
                    NewDR[@"ParentID"] = 0;
                    NewDR[@"SortType"] = 2;
                    ListDataTable.Rows.Add(NewDR);
                }
            }
            // Clears the balance columns on every row except the last, which is the Total row
            // whenever one was added. Only the Total keeps the turnover balances, and the Sum rows
            // start from 0 before the running balances are written.
            for (i = 0; i < ListDataTable.Rows.Count - 1; i++)
            {
                ListDataTable.Rows[i][@"Debit balance"] = 0;
                ListDataTable.Rows[i][@"Credit balance"] = 0;
                ListDataTable.Rows[i][@"Debit equivalent balance"] = 0;
                ListDataTable.Rows[i][@"Credit equivalent balance"] = 0;
                ListDataTable.Rows[i][@"Debit equivalent2 balance"] = 0;
                ListDataTable.Rows[i][@"Credit equivalent2 balance"] = 0;
                ListDataTable.Rows[i][@"Stock balance"] = 0;
            }
            // The Start row is added after the zeroing loop, so it keeps the opening balances from
            // the turnover row. It records the account's own ID in CorrAccountID.
            if (OToper.Rows.Count > 0 && ListDataTable.Rows.Count > 0)
            {
                AccountType = MyDORVOTRO_Tools.GetIntValue(OToper.Rows[0][@"Type"].ToString());
                NewDR = ListDataTable.NewRow();
                NewDR[@"Range"] = pDPCCstruct.DiapazonStartDate.Date.ToString("dd.MM.yyyy"); ;
                NewDR[@"Debit balance"] = OToper.Rows[0][@"Start debit balance"];
                NewDR[@"Credit balance"] = OToper.Rows[0][@"Start credit balance"];
                NewDR[@"Debit equivalent balance"] = OToper.Rows[0][@"Start debit equivalent"];
                NewDR[@"Credit equivalent balance"] = OToper.Rows[0][@"Start credit equivalent"];
                NewDR[@"Debit equivalent2 balance"] = OToper.Rows[0][@"Start debit equivalent2"];
                NewDR[@"Credit equivalent2 balance"] = OToper.Rows[0][@"Start credit equivalent2"];
                NewDR[@"Stock balance"] = OToper.Rows[0][@"Start stock balance"];
                NewDR[@"CorrAccountID"] = OToper.Rows[0][@"OA_AccountsID"];
                NewDR[@"Correspondent account"] = @"Start";
                NewDR[@"Level"] = 0;
                NewDR[@"SortType"] = 0;
                NewDR[@"ParentID"] = 0;
                ListDataTable.Rows.Add(NewDR);
            }

            if (!String.IsNullOrEmpty(Account) && ListDataTable.Rows.Count > 0)
            {
                // Sorting by SortType puts the Start row (0) first, then the period and Sum rows
                // (1), then the Total row (2).
                DV = ListDataTable.DefaultView;
                DV.Sort = @"SortType";
                ListDataTable = DV.ToTable();
                // After the sort, the Start row is expected at DRS[0] and the Sum rows follow in
                // block order, one per block, so the running balance moves forward block by block.
                DRS = ListDataTable.Select(@"[Correspondent account]='Start' OR [Correspondent account]='Sum'");
                // Debit-side accounts (type 0): the balance starts at the opening debit minus the
                // opening credit and each block adds its debit minus its credit. For example, an
                // opening balance of 100/0, a block of 50 debit and 80 credit gives 70, written as
                // Debit balance 70; a next block of 0/100 gives -30, written as Credit balance 30.
                if (AccountType == 0)
                {
                    if (DRS.Length > 0)
                    {
                        CalculationSumDebitAmount = MyDORVOTRO_Tools.GetDoubleValue(DRS[0][@"Debit balance"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(DRS[0][@"Credit balance"].ToString(), 8);
                        CalculationSumDebitEquivalent = MyDORVOTRO_Tools.GetDoubleValue(DRS[0][@"Debit equivalent balance"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(DRS[0][@"Credit equivalent balance"].ToString(), 8);
                        CalculationSumDebitEquivalent2 = MyDORVOTRO_Tools.GetDoubleValue(DRS[0][@"Debit equivalent2 balance"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(DRS[0][@"Credit equivalent2 balance"].ToString(), 8);
                        CalculationSumDebitStock = MyDORVOTRO_Tools.GetDoubleValue(DRS[0][@"Stock balance"].ToString(), 8);
                        // Only one side of each pair is written per Sum row; the other side stays
                        // at the 0 set by the zeroing loop.
                        for (j = 1; j < DRS.Length; j++)
                        {
                            SrDR = DRS[j];
                            CalculationSumDebitAmount += MyDORVOTRO_Tools.GetDoubleValue(SrDR[@"Debit amount"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(SrDR[@"Credit amount"].ToString(), 8);
                            CalculationSumDebitEquivalent += MyDORVOTRO_Tools.GetDoubleValue(SrDR[@"Debit equivalent"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(SrDR[@"Credit equivalent"].ToString(), 8);
                            CalculationSumDebitEquivalent2 += MyDORVOTRO_Tools.GetDoubleValue(SrDR[@"Debit equivalent2"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(SrDR[@"Credit equivalent2"].ToString(), 8);
                            CalculationSumDebitStock += MyDORVOTRO_Tools.GetDoubleValue(SrDR[@"Debit stock"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(SrDR[@"Credit stock"].ToString(), 8);

                            // A balance of exactly zero goes to the credit side as 0, and the
                            // debit side also stays 0.
                            if (CalculationSumDebitAmount > 0)
                                SrDR[@"Debit balance"] = CalculationSumDebitAmount;
                            else
                                SrDR[@"Credit balance"] = -CalculationSumDebitAmount;

                            if (CalculationSumDebitEquivalent > 0)
                                SrDR[@"Debit equivalent balance"] = CalculationSumDebitEquivalent;
                            else
                                SrDR[@"Credit equivalent balance"] = -CalculationSumDebitEquivalent;

                            if (CalculationSumDebitEquivalent2 > 0)
                                SrDR[@"Debit equivalent2 balance"] = CalculationSumDebitEquivalent2;
                            else
                                SrDR[@"Credit equivalent2 balance"] = -CalculationSumDebitEquivalent2;

                            // Stock keeps a single signed running value, starting from the Start
                            // row's stock balance and adding each block's debit stock minus its
                            // credit stock.
                            SrDR[@"Stock balance"] = CalculationSumDebitStock;
                        }
                    }
                }
                else
                {
                    // Credit-side accounts mirror the debit case: credit minus debit, with
                    // positive values written to the credit columns. Stock balances are not
                    // carried forward in this branch.
                    if (DRS.Length > 0)
                    {
                        CalculationSumDebitAmount = MyDORVOTRO_Tools.GetDoubleValue(DRS[0][@"Credit balance"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(DRS[0][@"Debit balance"].ToString(), 8);
                        CalculationSumDebitEquivalent = MyDORVOTRO_Tools.GetDoubleValue(DRS[0][@"Credit equivalent balance"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(DRS[0][@"Debit equivalent balance"].ToString(), 8);
                        CalculationSumDebitEquivalent2 = MyDORVOTRO_Tools.GetDoubleValue(DRS[0][@"Credit equivalent2 balance"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(DRS[0][@"Debit equivalent2 balance"].ToString(), 8);

                        for (j = 1; j < DRS.Length; j++)
                        {
                            SrDR = DRS[j];
                            CalculationSumDebitAmount += MyDORVOTRO_Tools.GetDoubleValue(SrDR[@"Credit amount"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(SrDR[@"Debit amount"].ToString(), 8);
                            CalculationSumDebitEquivalent += MyDORVOTRO_Tools.GetDoubleValue(SrDR[@"Credit equivalent"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(SrDR[@"Debit equivalent"].ToString(), 8);
                            CalculationSumDebitEquivalent2 += MyDORVOTRO_Tools.GetDoubleValue(SrDR[@"Credit equivalent2"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(SrDR[@"Debit equivalent2"].ToString(), 8);
                            if (CalculationSumDebitAmount > 0)
                                SrDR[@"Credit balance"] = CalculationSumDebitAmount;
                            else
                                SrDR[@"Debit balance"] = -CalculationSumDebitAmount;

                            if (CalculationSumDebitEquivalent > 0)
                                SrDR[@"Credit equivalent balance"] = CalculationSumDebitEquivalent;
                            else
                                SrDR[@"Debit equivalent balance"] = -CalculationSumDebitEquivalent;

                            if (CalculationSumDebitEquivalent2 > 0)
                                SrDR[@"Credit equivalent2 balance"] = CalculationSumDebitEquivalent2;
                            else
                                SrDR[@"Debit equivalent2 balance"] = -CalculationSumDebitEquivalent2;
                        }
                    }
                }
                // IDs are the 1-based row positions after the sort, so the Start row gets 1 and
                // the Total row gets the highest ID.
                for (j = 1; j <= ListDataTable.Rows.Count; j++)
                {
                    ListDataTable.Rows[j - 1][@"ID"] = j;
                }
                // Turns each ParentID from an account ID into the ID of the nearest earlier row
                // whose CorrAccountID is that account. For example, a row with ParentID 12 and an
                // earlier header row with CorrAccountID 12 and ID 4 gets ParentID 4. The loop
                // starts at index 2 and stops before the last row, so the Start row, the row after
                // it and the final row keep their stored ParentID.
                for (j = 2; j < ListDataTable.Rows.Count - 1; j++)
                {
                    Rlevel = MyDORVOTRO_Tools.GetIntValue(ListDataTable.Rows[j][@"ParentID"].ToString());
                    if (Rlevel > 0)
                    {
                        for (i = j - 1; i > 0; i--)
                        {
                            if (MyDORVOTRO_Tools.GetIntValue(ListDataTable.Rows[i][@"CorrAccountID"].ToString()) == Rlevel)
                            {
                                ListDataTable.Rows[j][@"ParentID"] = ListDataTable.Rows[i][@"ID"];
                                break;
                            }
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Passes the refresh of one row to the shared tools. The ID column name comes from the
        /// class field IDFieldName, not from the ID_FieldName parameter, while ViewName and
        /// ActiveDatabase are the parameters, which hide the fields of the same names.
        /// </summary>
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, String ViewName, String ID_FieldName, int ID_Values)
        {
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, (int)ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }
        /// <summary>
        /// Builds a WHERE clause on the detailed view: when ShowDiapazon is set, a date range from
        /// start up to end exclusive, plus currency, cost centre and cost unit IN lists when given.
        /// CurretWHERE is then added with AND. When ShowDiapazon is off, CurretWHERE is returned
        /// exactly as passed, untrimmed.
        /// </summary>
        private String ConstrucesEntriesWHERE(DPCCstruct pDPCCstruct, String CurretWHERE = "")
        {
            string RetVal = "";
            if (pDPCCstruct.ShowDiapazon)
            {
                RetVal = "" +
                @"WHERE [ViewOA_AccountStatementDetailed].[Transaction date]>=" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonStartDate, ActiveDatabase.isDBCompactEdition) + @" AND" +
                @" [ViewOA_AccountStatementDetailed].[Transaction date]<" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonEndDate, ActiveDatabase.isDBCompactEdition) +
                ((MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CurrenciesIDs) != "" && MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CurrenciesIDs) != "0" && MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CurrenciesIDs) != "-1") ? " AND [ViewOA_AccountStatementDetailed].[OA_CurrenciesID] IN" + " (" + SafeIDList(MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CurrenciesIDs)) + ")" : "") +
                ((MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostCentreIDs) != "") ? "AND [ViewOA_AccountStatementDetailed].[OA_CostCentreID] IN" + " (" + SafeIDList(pDPCCstruct.CostCentreIDs) + ")" : "") +
                ((MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostUnitIDs) != "") ? " AND [ViewOA_AccountStatementDetailed].[OA_CostUnitID] IN" + " (" + SafeIDList(pDPCCstruct.CostUnitIDs) + ")" : "");
                // A leading "WHERE " in any letter case is cut off so it can be appended after
                // AND. The text must be longer than six characters after trimming; a bare "WHERE "
                // is appended unchanged.
                if (CurretWHERE.Trim() != "")
                {
                    bool Replaces = false;
                    if (CurretWHERE.Trim().Length > 6)
                    {
                        if (CurretWHERE.Trim().Substring(0, 6).ToUpper() == "WHERE ")
                        {
                            Replaces = true;
                        }
                    }
                    if (Replaces)
                    {
                        RetVal = RetVal + " AND " + CurretWHERE.Trim().Substring(6);
                    }
                    else
                    {
                        RetVal = RetVal + " AND " + CurretWHERE.Trim();
                    }
                }

            }
            else
            {
                RetVal = CurretWHERE;
            }
            return RetVal;
        }
        /// <summary>
        /// Defines the 28 result columns: account identity and hierarchy, eight amount columns,
        /// seven balance columns, the block dates, SortType (0 Start, 1 block and Sum rows, 2
        /// Total) and ID. The ref parameter is replaced, not cleared.
        /// </summary>
        private void CreateTable(ref DataTable ListDataTable)
        {
            ListDataTable = new DataTable();
            ListDataTable.Columns.Add(@"Range", typeof(string));
            ListDataTable.Columns.Add(@"CorrAccountID", typeof(int));
            ListDataTable.Columns.Add(@"Correspondent account", typeof(string));
            ListDataTable.Columns.Add(@"Level", typeof(int));
            ListDataTable.Columns.Add(@"OA_ItemsID", typeof(int));
            ListDataTable.Columns.Add(@"OA_DebitorCreditorID", typeof(int));
            ListDataTable.Columns.Add(@"Category", typeof(int));
            ListDataTable.Columns.Add(@"Correspondent account name", typeof(string));
            ListDataTable.Columns.Add(@"ParentID", typeof(int));

            ListDataTable.Columns.Add(@"Debit amount", typeof(double));
            ListDataTable.Columns.Add(@"Credit amount", typeof(double));
            ListDataTable.Columns.Add(@"Debit equivalent", typeof(double));
            ListDataTable.Columns.Add(@"Credit equivalent", typeof(double));
            ListDataTable.Columns.Add(@"Debit equivalent2", typeof(double));
            ListDataTable.Columns.Add(@"Credit equivalent2", typeof(double));
            ListDataTable.Columns.Add(@"Debit stock", typeof(double));
            ListDataTable.Columns.Add(@"Credit stock", typeof(double));

            ListDataTable.Columns.Add(@"Debit balance", typeof(double));
            ListDataTable.Columns.Add(@"Credit balance", typeof(double));
            ListDataTable.Columns.Add(@"Debit equivalent balance", typeof(double));
            ListDataTable.Columns.Add(@"Credit equivalent balance", typeof(double));
            ListDataTable.Columns.Add(@"Debit equivalent2 balance", typeof(double));
            ListDataTable.Columns.Add(@"Credit equivalent2 balance", typeof(double));
            ListDataTable.Columns.Add(@"Stock balance", typeof(double));

            ListDataTable.Columns.Add(@"DateFrom", typeof(DateTime));
            ListDataTable.Columns.Add(@"DateTo", typeof(DateTime));
            ListDataTable.Columns.Add(@"SortType", typeof(Int16));
            ListDataTable.Columns.Add(@"ID", typeof(int));
        }
        /// <summary>
        /// Builds one period query: BaseQuery (the stored view SQL) becomes the derived table BQ,
        /// filtered to Delay 0 and the date range from start up to end exclusive, then grouped by
        /// the correspondent-account columns with the eight amounts summed.
        /// </summary>
        private String getSQLStringByRange(
            DateTime RangeStartDate,
            DateTime RangeEndDate,
            string Account,
            DPCCstruct pDPCCstruct,
            string BQParentFilter,
            string BaseQuery)
        {
            String RetVal = "";
            // The stock sums name their columns without the BQ prefix, so they resolve against the
            // only source in the FROM clause.
            RetVal = @"SELECT BQ.[CorrAccountID],BQ.[Correspondent account],BQ.[OA_ItemsID],BQ.[OA_DebitorCreditorID],BQ.[Category],BQ.[Correspondent account name],BQ.[ParentID],SUM(BQ.[Debit amount]) AS [Debit amount],SUM(BQ.[Credit amount]) AS [Credit amount],SUM(BQ.[Debit equivalent]) AS [Debit equivalent],SUM(BQ.[Credit equivalent]) AS [Credit equivalent],SUM(BQ.[Debit equivalent2]) AS [Debit equivalent2],SUM(BQ.[Credit equivalent2]) AS [Credit equivalent2],SUM([Debit stock]) AS [Debit stock],SUM([Credit stock]) AS [Credit stock]  FROM (" + BaseQuery + ") AS BQ";
            // Dates are written as yyyy-MM-dd text, which SQL Server reads as a date; the end is
            // exclusive, so a one-day block ends at the next midnight.
            RetVal = RetVal + @" WHERE BQ.[Delay]=0 AND BQ.[Transaction date]>='" + RangeStartDate.ToString("yyyy-MM-dd") + @"' AND BQ.[Transaction date]<'" + RangeEndDate.ToString("yyyy-MM-dd") + @"'";
            // With no account, the filter asks for an empty account code. With an account, the
            // parent-based filter from ListRefresh takes precedence; otherwise the code is matched
            // exactly with quotes doubled.
            if (String.IsNullOrEmpty(Account))
            {
                RetVal += @" AND BQ.[Account]=N''";
            }
            else
            {
                if (BQParentFilter == "")
                {
                    RetVal = RetVal + @" AND BQ.[Account]=N'" + Account.Replace("'", "''") + @"'";
                }
                else
                {
                    RetVal = RetVal + @" AND " + BQParentFilter;
                }
            }
            if ((MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostCentreIDs).Trim()) != "")
            {
                RetVal = RetVal + @" AND BQ.[OA_CostCentreID] IN(" + SafeIDList(pDPCCstruct.CostCentreIDs) + @")";
            }
            if ((MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostUnitIDs).Trim()) != "")
            {
                RetVal = RetVal + @" AND BQ.[OA_CostUnitID] IN(" + SafeIDList(pDPCCstruct.CostUnitIDs) + @")";
            }
            // The currency value is converted to an int first, and only a positive ID adds an
            // equality filter. Its original text, not the converted number, is what is put into
            // the SQL.
            if (Convert.ToInt32(pDPCCstruct.CurrenciesIDs) > 0)
            {
                RetVal = RetVal + @" AND BQ.[OA_CurrenciesID] =" + pDPCCstruct.CurrenciesIDs;
            }
            // Grouping keeps one row per correspondent account, item, debtor/creditor, category,
            // name and parent, so an account can appear more than once in a block when these
            // differ.
            RetVal += @"  GROUP BY BQ.[CorrAccountID],BQ.[Correspondent account],BQ.[OA_ItemsID],BQ.[OA_DebitorCreditorID],BQ.[Category],BQ.[Correspondent account name],BQ.[ParentID]";

            return RetVal;
        }
        /// <summary>
        /// Appends one block to ListDataTable. For each grouped row it adds any missing ancestor
        /// header rows, then the row itself, adds its amounts to the block sums and to the grand
        /// totals passed by ref, and rolls the amounts up into its header rows. It closes the block
        /// with a Sum row. An empty WorkTable adds nothing, not even a Sum row.
        /// </summary>
        private void AddParentsAndCalcSums(
            ref DataTable ListDataTable,
            DataTable WorkTable,
            DateTime StartDate,
            DateTime EndDate,
            String Range,
            ref double TotalSumDebitAmount,
            ref double TotalSumCreditAmount,
            ref double TotalSumDebitEquivalent,
            ref double TotalSumCreditEquivalent,
            ref double TotalSumDebitEquivalent2,
            ref double TotalSumCreditEquivalent2,
            ref double TotalSumDebitStock,
            ref double TotalSumCreditStock)
        {


            DataRow DR;

            double RangeDebitAmount = 0;
            double RangeCreditAmount = 0;
            double RangeDebitEquivalent = 0;
            double RangeCreditEquivalent = 0;
            double RangeDebitEquivalent2 = 0;
            double RangeCreditEquivalent2 = 0;
            double RangeDebitStock = 0;
            double RangeCreditStock = 0;

            bool RangeIsDraw = false;
            int StartListDataTableRows = 0;
            int gl, i, k;
            int CurrentParentID;
            int CurrentAccountID;
            bool FindIt;
            bool FindItEx;
            int CurrentDataLevel;
            double CurrentDebitAmount;
            double CurrentCreditAmount;
            double CurrentDebitEquivalent;
            double CurrentCreditEquivalent;
            double CurrentDebitEquivalent2;
            double CurrentCreditEquivalent2;
            double CurrentDebitStock;
            double CurrentCreditStock;
            // Same columns as the AccountsInfo query, so GetAncestorsByParentID can copy values
            // across by column name.
            DataTable Ancestors = new DataTable();
            Ancestors.Columns.Add(@"OA_AccountsID", typeof(int));
            Ancestors.Columns.Add(@"Account", typeof(string));
            Ancestors.Columns.Add(@"Name", typeof(string));
            Ancestors.Columns.Add(@"Level", typeof(int));
            Ancestors.Columns.Add(@"ParentID", typeof(int));
            if (WorkTable.Rows.Count > 0)
            {
                RangeIsDraw = false;
                // Rows before this index belong to earlier blocks; every search below stays within
                // the current block, so each block gets its own header rows and its own totals.
                StartListDataTableRows = ListDataTable.Rows.Count;
                RangeDebitAmount = 0;
                RangeCreditAmount = 0;
                RangeDebitEquivalent = 0;
                RangeCreditEquivalent = 0;
                RangeDebitEquivalent2 = 0;
                RangeCreditEquivalent2 = 0;
                RangeDebitStock = 0;
                RangeCreditStock = 0;
                for (gl = 0; gl < WorkTable.Rows.Count; gl++)
                {
                    CurrentDataLevel = 0;
                    // The row's ParentID is an account ID here; ListRefresh later remaps it to a
                    // row ID.
                    CurrentParentID = MyDORVOTRO_Tools.GetIntValue(WorkTable.Rows[gl]["ParentID"].ToString());
                    if (CurrentParentID > 0)
                    {
                        FindIt = false;
                        // A row in this block that already has the same parent is a sibling, so
                        // its Level is reused and no ancestor headers are needed.
                        for (i = ListDataTable.Rows.Count - 1; i >= StartListDataTableRows; i--)
                        {
                            if (CurrentParentID == MyDORVOTRO_Tools.GetIntValue(ListDataTable.Rows[i]["ParentID"].ToString()))
                            {
                                FindIt = true;
                                CurrentDataLevel = MyDORVOTRO_Tools.GetIntValue(ListDataTable.Rows[i][@"Level"].ToString());
                                break;
                            }
                        }
                        // With no sibling yet, the ancestor chain is fetched root-first and a
                        // header row is added for each ancestor not already in the block. Each
                        // added header raises CurrentDataLevel to its own Level plus 1, so after
                        // the loop it holds the deepest added header's level plus 1.
                        if (!FindIt)
                        {
                            GetAncestorsByParentID(CurrentParentID, ref Ancestors);
                            if (Ancestors.Rows.Count > 0)
                            {
                                for (i = 0; i < Ancestors.Rows.Count; i++)
                                {
                                    FindItEx = false;
                                    CurrentAccountID = MyDORVOTRO_Tools.GetIntValue(Ancestors.Rows[i][@"OA_AccountsID"].ToString());
                                    for (k = ListDataTable.Rows.Count - 1; k >= StartListDataTableRows; k--)
                                    {
                                        if (CurrentAccountID == MyDORVOTRO_Tools.GetIntValue(ListDataTable.Rows[k]["CorrAccountID"].ToString()))
                                        {
                                            FindItEx = true;
                                            break;
                                        }
                                    }
                                    if (!FindItEx)
                                    {
                                        DR = ListDataTable.NewRow();
                                        DR[@"CorrAccountID"] = Ancestors.Rows[i][@"OA_AccountsID"];
                                        DR[@"Correspondent account"] = Ancestors.Rows[i][@"Account"];
                                        DR[@"Correspondent account name"] = Ancestors.Rows[i][@"Name"];
                                        DR[@"ParentID"] = Ancestors.Rows[i][@"ParentID"];
                                        DR[@"DateFrom"] = StartDate;
                                        DR[@"DateTo"] = EndDate;
                                        DR[@"SortType"] = 1;
                                        // The range label is written only on the first row added
                                        // in the block, header or data, so the label appears once
                                        // per block.
                                        if (!RangeIsDraw)
                                        {
                                            DR[@"Range"] = Range;
                                            RangeIsDraw = true;
                                        }
                                        DR[@"Level"] = Ancestors.Rows[i][@"Level"];
                                        CurrentDataLevel = MyDORVOTRO_Tools.GetIntValue(Ancestors.Rows[i][@"Level"].ToString()) + 1;
                                        ListDataTable.Rows.Add(DR);
                                    }
                                }
                            }
                        }
                    }
                    // The data row copies the grouped query columns. Header rows added above were
                    // created without amounts and collect them only through the roll-up below.
                    DR = ListDataTable.NewRow();
                    DR[@"CorrAccountID"] = WorkTable.Rows[gl]["CorrAccountID"];
                    DR[@"Correspondent account"] = WorkTable.Rows[gl]["Correspondent account"];
                    DR[@"OA_ItemsID"] = WorkTable.Rows[gl]["OA_ItemsID"];
                    DR[@"OA_DebitorCreditorID"] = WorkTable.Rows[gl]["OA_DebitorCreditorID"];
                    DR[@"Category"] = WorkTable.Rows[gl]["Category"];
                    DR[@"Correspondent account name"] = WorkTable.Rows[gl]["Correspondent account name"];
                    DR[@"ParentID"] = WorkTable.Rows[gl]["ParentID"];
                    DR[@"Debit amount"] = WorkTable.Rows[gl]["Debit amount"];
                    DR[@"Credit amount"] = WorkTable.Rows[gl]["Credit amount"];
                    DR[@"Debit equivalent"] = WorkTable.Rows[gl]["Debit equivalent"];
                    DR[@"Credit equivalent"] = WorkTable.Rows[gl]["Credit equivalent"];
                    DR[@"Debit equivalent2"] = WorkTable.Rows[gl]["Debit equivalent2"];
                    DR[@"Credit equivalent2"] = WorkTable.Rows[gl]["Credit equivalent2"];
                    DR[@"Debit stock"] = WorkTable.Rows[gl]["Debit stock"];
                    DR[@"Credit stock"] = WorkTable.Rows[gl]["Credit stock"];
                    if (!RangeIsDraw)
                    {
                        DR[@"Range"] = Range;
                        RangeIsDraw = true;
                    }
                    DR[@"DateFrom"] = StartDate;
                    DR[@"DateTo"] = EndDate;
                    DR[@"SortType"] = 1;
                    DR[@"Level"] = CurrentDataLevel;

                    CurrentDebitAmount = MyDORVOTRO_Tools.GetDoubleValue(DR[@"Debit amount"].ToString(), 8);
                    CurrentCreditAmount = MyDORVOTRO_Tools.GetDoubleValue(DR[@"Credit amount"].ToString(), 8);
                    CurrentDebitEquivalent = MyDORVOTRO_Tools.GetDoubleValue(DR[@"Debit equivalent"].ToString(), 8);
                    CurrentCreditEquivalent = MyDORVOTRO_Tools.GetDoubleValue(DR[@"Credit equivalent"].ToString(), 8);
                    CurrentDebitEquivalent2 = MyDORVOTRO_Tools.GetDoubleValue(DR[@"Debit equivalent2"].ToString(), 8);
                    CurrentCreditEquivalent2 = MyDORVOTRO_Tools.GetDoubleValue(DR[@"Credit equivalent2"].ToString(), 8);
                    CurrentDebitStock = MyDORVOTRO_Tools.GetDoubleValue(DR[@"Debit stock"].ToString(), 8);
                    CurrentCreditStock = MyDORVOTRO_Tools.GetDoubleValue(DR[@"Credit stock"].ToString(), 8);




                    // Block sums feed the Sum row, and the ref totals keep growing across every
                    // block for the Total row in ListRefresh.
                    RangeDebitAmount += CurrentDebitAmount;
                    RangeCreditAmount += CurrentCreditAmount;
                    RangeDebitEquivalent += CurrentDebitEquivalent;
                    RangeCreditEquivalent += CurrentCreditEquivalent;
                    RangeDebitEquivalent2 += CurrentDebitEquivalent2;
                    RangeCreditEquivalent2 += CurrentCreditEquivalent2;
                    RangeDebitStock += CurrentDebitStock;
                    RangeCreditStock += CurrentCreditStock;

                    TotalSumDebitAmount += CurrentDebitAmount;
                    TotalSumCreditAmount += CurrentCreditAmount;
                    TotalSumDebitEquivalent += CurrentDebitEquivalent;
                    TotalSumCreditEquivalent += CurrentCreditEquivalent;
                    TotalSumDebitEquivalent2 += CurrentDebitEquivalent2;
                    TotalSumCreditEquivalent2 += CurrentCreditEquivalent2;
                    TotalSumDebitStock += CurrentDebitStock;
                    TotalSumCreditStock += CurrentCreditStock;

                    CurrentParentID = MyDORVOTRO_Tools.GetIntValue(DR["ParentID"].ToString());
                    ListDataTable.Rows.Add(DR);
                    // Walks from the new row up the parent chain inside this block, adding its
                    // amounts, rounded to 8 decimals, to each header found. For example, a row
                    // with 10 debit under account 12, whose header has ParentID 3, adds 10 to
                    // header 12, then 10 to header 3, and stops when ParentID 0 is reached.
                    if (CurrentParentID > 0)
                    {
                        k = ListDataTable.Rows.Count - 2;
                        // If an ancestor row is not found in this block, the walk stops there.
                        while (CurrentParentID > 0)
                        {
                            for (i = k; i >= StartListDataTableRows; i--)
                            {
                                if (CurrentParentID == MyDORVOTRO_Tools.GetIntValue(ListDataTable.Rows[i]["CorrAccountID"].ToString()))
                                {
                                    DR = ListDataTable.Rows[i];
                                    DR["Debit amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Debit amount"].ToString(), 8) + CurrentDebitAmount, 8);
                                    DR["Credit amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Credit amount"].ToString(), 8) + CurrentCreditAmount, 8);
                                    DR["Debit equivalent"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Debit equivalent"].ToString(), 8) + CurrentDebitEquivalent, 8);
                                    DR["Credit equivalent"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Credit equivalent"].ToString(), 8) + CurrentCreditEquivalent, 8);
                                    DR["Debit equivalent2"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Debit equivalent2"].ToString(), 8) + CurrentDebitEquivalent2, 8);
                                    DR["Credit equivalent2"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Credit equivalent2"].ToString(), 8) + CurrentCreditEquivalent2, 8);
                                    DR["Debit stock"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Debit stock"].ToString(), 8) + CurrentDebitStock, 8);
                                    DR["Credit stock"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Credit stock"].ToString(), 8) + CurrentCreditStock, 8);
                                    CurrentParentID = MyDORVOTRO_Tools.GetIntValue(ListDataTable.Rows[i]["ParentID"].ToString());
                                    // Each next search starts just above the header just updated,
                                    // because headers are inserted top-down and a parent always
                                    // sits earlier than its children.
                                    k = i - 1;
                                    break;
                                }
                            }
                            if (i < StartListDataTableRows) break;
                        }
                    }


                }
                // The Sum row has no CorrAccountID and no range label. ListRefresh later finds it
                // by the text "Sum" to write the running balances.
                DR = ListDataTable.NewRow();
                DR[@"Correspondent account"] = @"Sum";
                DR[@"Debit amount"] = RangeDebitAmount;
                DR[@"Credit amount"] = RangeCreditAmount;
                DR[@"Debit equivalent"] = RangeDebitEquivalent;
                DR[@"Credit equivalent"] = RangeCreditEquivalent;
                DR[@"Debit equivalent2"] = RangeDebitEquivalent2;
                DR[@"Credit equivalent2"] = RangeCreditEquivalent2;
                DR[@"Debit stock"] = RangeDebitStock;
                DR[@"Credit stock"] = RangeCreditStock;

                DR[@"DateFrom"] = StartDate;
                DR[@"DateTo"] = EndDate;
                DR[@"Level"] = 0;
                DR[@"ParentID"] = 0;
                DR[@"SortType"] = 1;
                ListDataTable.Rows.Add(DR);
            }
        }
    }
}
