/*
 * Builds an account turnover report as a DataTable, working against either SQL Server or SQL
 * Server Compact. For each account row read from a view it fills in opening balances, period debit
 * and credit turnovers, and closing balances for amount, two equivalents and stock, then rolls
 * children up into their parents. ListFillData prepares three read slots (accounts, opening sums,
 * period turnovers), and ListRefresh builds the entry SQL, reads all three and runs a fixed chain:
 * copy per-account sums, fill non-leaf accounts whose children are absent through a temporary
 * OA_TreeBranches set, sum up the tree, drop rows without a result. Totals of root accounts
 * accumulate in the one-row Statistics table. Steps hand data to each other through instance
 * fields, so ListFillData must run before ListRefresh.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using GalmeBex;
using System.Runtime.InteropServices;

namespace OA_BusinessObject
{
    /// <summary>
    /// Exposed to COM. EntriesForBalance, EntriesByParent and Statistics are public fields that
    /// keep the results of the last refresh.
    /// </summary>
    [ComVisible(true)]
    public class Turnover
    {
        /// <summary>
        /// Helper used for every read, SQL fragment and value conversion. Its ErrorNumber,
        /// ErrorDescription and ErrorCommand carry the details of a failed read into
        /// ActiveDatabase.ErrorAdd.
        /// </summary>
        private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
        /// <summary>
        /// Set by ListFillData. Every later method reads connections, transactions, timeout and
        /// edition from it, so nothing works until ListFillData has run.
        /// </summary>
        private DataBase ActiveDatabase;
        private bool IsExternalDBTransaction = false;
        /// <summary>
        /// Three read descriptions filled by ListFillData: slot 0 is the account view, slot 1 the
        /// opening sums per account, slot 2 the period turnovers per account. Slot 0's WHERE_String
        /// is also read back while the entry SQL is built.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        /// <summary>
        /// Receives the tables ReadDataFromDatabase returns, index for index with
        /// MySaveDataToDatabaseForList.
        /// </summary>
        private DataTable[] WorkingDataTableForList;
        /// <summary>
        /// Period turnovers per account from slot 2, already split into debit and credit columns by
        /// the query.
        /// </summary>
        DataTable Entries = new DataTable();
        /// <summary>
        /// Net signed sums per account for entries before the period start, from slot 1.
        /// </summary>
        public DataTable EntriesForBalance = new DataTable();
        /// <summary>
        /// Scratch table for the by-parent queries. It is reset before each of its two fills.
        /// </summary>
        public DataTable EntriesByParent = new DataTable();
        /// <summary>
        /// A single row of totals over root accounts, rebuilt on each refresh by
        /// AddStatisticsFields and SumStatistics.
        /// </summary>
        public DataTable Statistics = new DataTable();
        /// <summary>
        /// Kept as fields because ReadDataFromDatabase takes these adapters by ref.
        /// </summary>
        SqlDataAdapter DBSqlDataAdapter;
        SqlCeDataAdapter DBCeSqlCeDataAdapter;
        /// <summary>
        /// Source view for the account rows. On SQL Server it also drives the subquery that limits
        /// entries to accounts this view returns.
        /// </summary>
        public string ViewName = "ViewTurnover";
        public string TableName = "OA_Accounts";
        public string IDFieldName = "OA_AccountsID";
        /// <summary>
        /// Extra entry filter from the caller, with or without a leading WHERE. It is applied only
        /// to period turnover queries.
        /// </summary>
        string EntriesFilter_String = "";
        /// <summary>
        /// Cleared on each DetectParentWithoutProgeny. The methods that build by-parent SQL take
        /// their own parameter of the same name instead.
        /// </summary>
        string AllCombineParenIDs = "";
        /// <summary>
        /// Sorted account rows shared between steps. FillBalancesAndTurnsByID sorts them by
        /// OA_AccountsID, and DetectParentWithoutProgeny re-sorts them by Level, ParentID and
        /// OA_AccountsID.
        /// </summary>
        DataRow[] ListDataTableDR;
        /// <summary>
        /// Read while ListRefresh builds the entry SQL and reset to false right after, so a caller
        /// must set it before each refresh. On Compact, the view filter is copied into the entry
        /// queries only when this is true.
        /// </summary>
        public bool FilterIsByAccountsID = false;
        /// <summary>
        /// Account IDs to insert into OA_TreeBranches under OA_TreeBranchesIdentityID;
        /// SaveProgenyParentIDs adds rows and SaveBranches writes them.
        /// </summary>
        private DataTable BranchesDataTable = new DataTable();
        /// <summary>
        /// Every non-leaf account with its ParentID, loaded by InitializeBranchIds and walked
        /// recursively by SaveProgenyParentIDs.
        /// </summary>
        private DataTable NotLeafeIDs = new DataTable();
        /// <summary>
        /// These adapters and builders bind BranchesDataTable to OA_TreeBranches. SaveBranches
        /// disposes them after writing.
        /// </summary>
        private SqlCeDataAdapter BranchesCeAdapter;
        private SqlCeCommandBuilder BranchesCeCommandBuilder;
        private SqlDataAdapter BranchesAdapter;
        private SqlCommandBuilder BranchesCommandBuilder;
        /// <summary>
        /// Key of the OA_TreeBranchesIdentity row created for this refresh. It groups this run's
        /// OA_TreeBranches rows so they can be queried and deleted together.
        /// </summary>
        private int OA_TreeBranchesIdentityID;

        /// <summary>
        /// Builds a new table through ListFillData using pDPCC.Structure and returns it whether or
        /// not the read succeeded. A failure is only recorded through ActiveDatabase.ErrorAdd.
        /// </summary>
        public DataTable GetDataTable(DataBase pActiveDataBase, DPCC pDPCC, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "", string pEntriesFilter_String = "")
        {
            DataTable ListDataTable = new DataTable();
            ListFillData(pActiveDataBase, ref ListDataTable, pDPCC.Structure,SELECT_TOP_RecordsCount, Filter_String, SORT_String, pEntriesFilter_String);
            return ListDataTable;
        }

        /// <summary>
        /// Stores the database, prepares the three read slots and delegates to ListRefresh. Slot 0
        /// reads the view with the given TOP count. Slots 1 and 2 are marked TableIsNotForUpdate,
        /// and ListRefresh fills in their SQL.
        /// </summary>
        public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, DPCCstruct pDPCCstruct, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "", string pEntriesFilter_String = "")
        {
            ActiveDatabase = pActiveDataBase;
           
            // The arrays are new on each call, so slot settings from an earlier refresh do not
            // carry over.
            MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[3];
            WorkingDataTableForList = new DataTable[3];       
            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

            MySaveDataToDatabaseForList[1].TableName = "OA_Entries";
            MySaveDataToDatabaseForList[1].ID_FieldName = "OA_EntriesID";
            MySaveDataToDatabaseForList[1].TableIsNotForUpdate = true;

            MySaveDataToDatabaseForList[2].TableName = "OA_Entries";
            MySaveDataToDatabaseForList[2].ID_FieldName = "OA_EntriesID";
            MySaveDataToDatabaseForList[2].TableIsNotForUpdate = true;
              
            return ListRefresh(ref ListDataTable, Filter_String, SORT_String, pDPCCstruct, pEntriesFilter_String);
        }
       
        /// <summary>
        /// Rebuilds the report into ListDataTable from the slots that ListFillData set up. It
        /// returns false only when the read fails. When the start date check fails, it logs error
        /// 51123 and goes on with slot 0 filtered to no rows.
        /// </summary>
        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String, DPCCstruct pDPCCstruct,string pEntriesFilter_String="")
        {            
            EntriesFilter_String = pEntriesFilter_String;
            Tools ToolsInstances = new Tools();

            // The period start must pass Tools.CheckStartDate against the database start date. The
            // logged text carries both dates.
            if (!ToolsInstances.CheckStartDate(ActiveDatabase, pDPCCstruct.DiapazonStartDate))
            {
                ActiveDatabase.ErrorAdd(51123,"", "<T>Period start date</T> <d>" + pDPCCstruct.DiapazonStartDate + "</d>\n" +
                                                  "<T>Start date</T> <d>" + ToolsInstances.GetStartDate(ActiveDatabase) + "</d>", 
                                                  MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
                // 1=2 is never true, so the view read yields its columns with no rows.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }
            else
            {
                MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;
                // GetViewPermission merges the caller's filter with the view's access rules. This
                // must be set before the two entry queries are built, because both builders read
                // this WHERE_String back.
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String, -1);
                // Opening query: net sums per account of entries dated before the period start.
                // Both entry queries are ordered by OA_AccountsID because FillBalancesAndTurnsByID
                // walks them in step with account rows sorted the same way.
                MySaveDataToDatabaseForList[1].SQL_SELECT_String = ConstrucesEntriesSELECTForBalances(pDPCCstruct, false, "", true);
                MySaveDataToDatabaseForList[1].ORDERBY_String = "OA_AccountsID";
                // Period query: debit and credit turnovers per account for entries from the start
                // date up to, but not including, the end date.
                MySaveDataToDatabaseForList[2].SQL_SELECT_String = ConstrucesEntriesSELECT(pDPCCstruct, false, "", false);
                MySaveDataToDatabaseForList[2].ORDERBY_String = "OA_AccountsID";              
            }
                   
            FilterIsByAccountsID = false;       

            // One call reads all three slots, using the Compact or the SQL Server connection
            // together with the active database's open transaction.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter,
                                                          ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter,
                                                          ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber,"Can not get data!", MyDORVOTRO_Tools.ErrorDescription, 
                                        MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
                // On failure the read is repeated with the view filtered to no rows, so
                // ListDataTable can still receive slot 0's table. Any exception from that
                // assignment is ignored, and false is returned.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter,
                                                      ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter,
                                                      ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                try
                {
                    ListDataTable = WorkingDataTableForList[0];
                }
                catch
                {
                }
                return false;
            }
            // Slot order matters: 0 is the account list, 1 the opening sums, 2 the period
            // turnovers.
            ListDataTable = WorkingDataTableForList[0];
            EntriesForBalance = WorkingDataTableForList[1];
            Entries = WorkingDataTableForList[2];
          
            // The step order is required. Per-account sums come first. Next, non-leaf rows whose
            // children are missing from the list get sums for their whole subtree. Then the
            // bottom-up roll-up runs, which depends on HasResult set by the earlier steps. Last,
            // rows still without a result are removed.
            AddStatisticsFields(pDPCCstruct);            
            FillBalancesAndTurnsByID(ref ListDataTable, pDPCCstruct);
            DetectParentWithoutProgeny(ref ListDataTable, pDPCCstruct);
            StartAndSumUp(ref ListDataTable, pDPCCstruct);          
            RemoveZeroResults(ref ListDataTable, pDPCCstruct);
            // Commits the deletions from RemoveZeroResults, so deleted rows drop out of Rows and
            // the table reports no pending changes.
            ListDataTable.AcceptChanges();                    
            return true;
        }

        /// <summary>
        /// Strips a leading WHERE keyword, in any case, so the caller's filter can be wrapped in
        /// parentheses after an existing WHERE. Example: "  where Amount&gt;0 " becomes
        /// "Amount&gt;0". A bare "WHERE" stays as it is, because the check needs more than six
        /// characters after trimming.
        /// </summary>
        private string Remove_WHERE(string EntriesFilter_String)
        {                   
            string TEMPEntriesFilter_String = EntriesFilter_String.Trim();
            if (TEMPEntriesFilter_String.Length > 6 && TEMPEntriesFilter_String.ToUpper().Substring(0,6)=="WHERE ") 
            {
                TEMPEntriesFilter_String = TEMPEntriesFilter_String.Substring(6);
            }
            return TEMPEntriesFilter_String;
        }

        /// <summary>
        /// Appends the conditions shared by every entry query. It starts with AND when the caller
        /// already wrote a WHERE, and with WHERE otherwise. Rows with Delay not 0 are always
        /// excluded, and internal turnovers are excluded unless IncludeInternalTurns is set.
        /// Opening mode keeps transactions before the period start. Period mode keeps non-opening
        /// transactions in [start, end). SQLDateTime formats the dates for the active edition.
        /// </summary>
        private string ConstructEntriesWHERE(DPCCstruct pDPCCstruct, bool GlueAND, bool IsStartBalance)
        {           
            string TEMPWHERE_String ="";
            if (GlueAND)
            {
                TEMPWHERE_String = " AND ";
            }
            else
            {
                TEMPWHERE_String = " WHERE ";
            }
            TEMPWHERE_String = TEMPWHERE_String + " [T].[Delay]=0 ";
               
            if (!pDPCCstruct.IncludeInternalTurns)
            {
                TEMPWHERE_String = TEMPWHERE_String + " AND [E].[InternalTurnOver]=0";
            }
            if (IsStartBalance)
            {
                TEMPWHERE_String = TEMPWHERE_String + " AND [T].[TransactionDate]<" + 
                                   MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonStartDate, ActiveDatabase.isDBCompactEdition);
            }
            else
            {
                TEMPWHERE_String = TEMPWHERE_String + " AND [T].[IsStartBalance]=0 AND [T].[TransactionDate]>=" +
                                   MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonStartDate, ActiveDatabase.isDBCompactEdition);

                TEMPWHERE_String = TEMPWHERE_String + " AND [T].[TransactionDate]<" +
                                   MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonEndDate, ActiveDatabase.isDBCompactEdition);
            }
            // "0" and "-1" select the two equivalent modes rather than a currency, so only other
            // non-empty values filter by currency.
            if (MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CurrenciesIDs) != "" && pDPCCstruct.CurrenciesIDs != "0" 
                                                                            && pDPCCstruct.CurrenciesIDs != "-1")
            {
                // The IDs go through BuildIDList, so only parsed integers reach the SQL text.
                TEMPWHERE_String = TEMPWHERE_String + " AND [E].[OA_CurrenciesID] IN (" + BuildIDList(MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CurrenciesIDs)) + ")";
            }
            if (MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostCentreIDs) != "")
            {
                TEMPWHERE_String = TEMPWHERE_String + " AND [E].[OA_CostCentreID] IN (" + BuildIDList(MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostCentreIDs)) + ")";
            }
            if (MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostUnitIDs) != "")
            {
                TEMPWHERE_String = TEMPWHERE_String + " AND [E].[OA_CostUnitID] IN (" + BuildIDList(MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostUnitIDs)) + ")";
            }

            return TEMPWHERE_String;
        }

        /// <summary>
        /// Turns a comma-separated ID string into a plain integer list. Each part is trimmed and
        /// parsed with the invariant culture, and parts that are not integers are dropped. Example:
        /// " 3, x,05" gives "3,5". If nothing parses it returns NULL, so the surrounding IN (NULL)
        /// matches no rows instead of being invalid SQL.
        /// </summary>
        private string BuildIDList(string IDs)
        {
            string Result = "";
            foreach (string Part in IDs.Split(','))
            {
                long Value;
                if (long.TryParse(Part.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out Value))
                {
                    Result = Result + (Result == "" ? "" : ",") + Value.ToString(CultureInfo.InvariantCulture);
                }
            }
            return Result == "" ? "NULL" : Result;
        }

        /// <summary>
        /// Adds the bookkeeping columns ParentIDs, HasResult and IsRoot, plus the double result
        /// columns that the fill, roll-up and Statistics steps read and write by name. The names
        /// must match those used in AddStatisticsFields. All adds share one try block, so an
        /// exception, such as a column that already exists, stops the remaining adds silently.
        /// </summary>
        private void AddAdditionalFields(ref DataTable ListDataTable, DPCCstruct pDCPWstruct)
        {
            try
            {
                ListDataTable.Columns.Add("ParentIDs", typeof(string));
                ListDataTable.Columns.Add("HasResult", typeof(bool));
                ListDataTable.Columns.Add("IsRoot", typeof(bool));

                ListDataTable.Columns.Add("Start debit balance", typeof(double));
                ListDataTable.Columns.Add("Start credit balance", typeof(double));
                ListDataTable.Columns.Add("Turnover debit", typeof(double));
                ListDataTable.Columns.Add("Turnover credit", typeof(double));
                ListDataTable.Columns.Add("Debit balance", typeof(double));
                ListDataTable.Columns.Add("Credit balance", typeof(double));

                ListDataTable.Columns.Add("Start stock balance", typeof(double));                
                ListDataTable.Columns.Add("Turnover stock debit", typeof(double));
                ListDataTable.Columns.Add("Turnover stock credit", typeof(double));
                ListDataTable.Columns.Add("Stock balance", typeof(double));

                
                ListDataTable.Columns.Add("Start debit equivalent", typeof(double));
                ListDataTable.Columns.Add("Start credit equivalent", typeof(double));
                ListDataTable.Columns.Add("Turnover debit equivalent", typeof(double));
                ListDataTable.Columns.Add("Turnover credit equivalent", typeof(double));
                ListDataTable.Columns.Add("Debit equivalent", typeof(double));
                ListDataTable.Columns.Add("Credit equivalent", typeof(double));
                
            
                ListDataTable.Columns.Add("Start debit equivalent2", typeof(double));
                ListDataTable.Columns.Add("Start credit equivalent2", typeof(double));
                ListDataTable.Columns.Add("Turnover debit equivalent2", typeof(double));
                ListDataTable.Columns.Add("Turnover credit equivalent2", typeof(double));
                ListDataTable.Columns.Add("Debit equivalent2", typeof(double));
                ListDataTable.Columns.Add("Credit equivalent2", typeof(double));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Creates the Statistics columns on the first call and only empties the rows on later
        /// calls. Either way it then adds exactly one row of nulls for SumStatistics to accumulate
        /// into. Each column name must also exist on the account rows, because SumStatistics reads
        /// the row value by that name.
        /// </summary>
        private void AddStatisticsFields(DPCCstruct pDPCCstruct)
        {
            if (Statistics.Columns.Count == 0)
            {
                try
                {
                    Statistics.Columns.Add("Start debit balance", typeof(double));
                    Statistics.Columns.Add("Start credit balance", typeof(double));
                    Statistics.Columns.Add("Turnover debit", typeof(double));
                    Statistics.Columns.Add("Turnover credit", typeof(double));
                    Statistics.Columns.Add("Debit balance", typeof(double));
                    Statistics.Columns.Add("Credit balance", typeof(double));

                    Statistics.Columns.Add("Start debit equivalent", typeof(double));
                    Statistics.Columns.Add("Start credit equivalent", typeof(double));
                    Statistics.Columns.Add("Turnover debit equivalent", typeof(double));
                    Statistics.Columns.Add("Turnover credit equivalent", typeof(double));
                    Statistics.Columns.Add("Debit equivalent", typeof(double));
                    Statistics.Columns.Add("Credit equivalent", typeof(double));


                    Statistics.Columns.Add("Start debit equivalent2", typeof(double));
                    Statistics.Columns.Add("Start credit equivalent2", typeof(double));
                    Statistics.Columns.Add("Turnover debit equivalent2", typeof(double));
                    Statistics.Columns.Add("Turnover credit equivalent2", typeof(double));
                    Statistics.Columns.Add("Debit equivalent2", typeof(double));
                    Statistics.Columns.Add("Credit equivalent2", typeof(double));

                    Statistics.Columns.Add("Start stock balance", typeof(double));
                    Statistics.Columns.Add("Turnover stock debit", typeof(double));
                    Statistics.Columns.Add("Turnover stock credit", typeof(double));
                    Statistics.Columns.Add("Stock balance", typeof(double));
                }
                catch
                {            
                }
            }
            else
            {
                Statistics.Clear();            
            }
            Statistics.Rows.Add();        
        }

        /// <summary>
        /// Finds non-leaf accounts whose children are not in the list and gives each one the totals
        /// of its whole subtree. Parents are taken in Level then ID order. HasProgeny searches
        /// children sorted by Level, ParentID then ID with a cursor that only moves forward, so
        /// both sorts must stay as they are. Each such parent's subtree IDs go into its ParentIDs
        /// column and into OA_TreeBranches, GetTurnsByParent queries by that set, and the temporary
        /// rows are deleted.
        /// </summary>
        private void DetectParentWithoutProgeny(ref DataTable ListDataTable,DPCCstruct pDPCCstruct)
        {
            ListDataTableDR = ListDataTable.Select("", "[Level],[ParentID],[OA_AccountsID]");

            DataRow[] TempListDataTableDR_0 = ListDataTable.Select("", "[Level],[OA_AccountsID]");                       
             
            int StartParentIDIndex = 0;
            AllCombineParenIDs = "";
            Tools MyTools = new Tools();
            bool IsFirstIteration = true;

            for (int i=0;i < TempListDataTableDR_0.Length; i++)
            {
                DataRow Dr = TempListDataTableDR_0[i];
                if (!MyDORVOTRO_Tools.GetBooleanValue(Dr["Leaf"].ToString()))
                {
                    // HasProgeny moves StartParentIDIndex forward as it scans, and the next
                    // parent's search continues from there.
                    if (!HasProgeny(ListDataTableDR,int.Parse(Dr["OA_AccountsID"].ToString()),int.Parse(Dr["Level"].ToString()),ref StartParentIDIndex))
                    {
                        string TEMP_CombineParenIDs = "";
                        // The branch table and identity are created lazily, only once the first
                        // childless parent is found.
                        if (IsFirstIteration)
                        {
                            InitializeBranchIds();
                            IsFirstIteration = false;
                        }                      

                        SaveProgenyParentIDs(Dr["OA_AccountsID"].ToString(), ref TEMP_CombineParenIDs);
                        
                        // A non-empty ParentIDs is what marks this row for FillTurnsByParent. Rows
                        // with an empty value are skipped there.
                        Dr["ParentIDs"] = TEMP_CombineParenIDs;
                    }
                    else 
                    {
                        // After a parent whose children are listed, the cursor is raised to the
                        // outer index i when that is larger.
                        if (i > StartParentIDIndex)
                        {
                            StartParentIDIndex = i;
                        }
                    }
                }                                    
            }

            // The by-parent query runs only when branch rows were written. The two DELETEs then
            // remove this refresh's branch rows and their identity row.
            if (SaveBranches())
            {
                GetTurnsByParent(ref ListDataTable, pDPCCstruct, "SELECT [ID] FROM [OA_TreeBranches] WHERE [OA_TreeBranchesIdentityID]=" + OA_TreeBranchesIdentityID.ToString());
                MyDORVOTRO_Tools.RunSQLCommand("DELETE [OA_TreeBranches] WHERE [OA_TreeBranchesIdentityID]=" + OA_TreeBranchesIdentityID.ToString(),
                    ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, false, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, 0, "", "",0);
                MyDORVOTRO_Tools.RunSQLCommand("DELETE [OA_TreeBranchesIdentity] WHERE [OA_TreeBranchesIdentityID]=" + OA_TreeBranchesIdentityID.ToString(),
                    ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, false, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, 0, "", "",0);
            }
            TempListDataTableDR_0 = null;
        }
        /// <summary>
        /// Writes BranchesDataTable to OA_TreeBranches and frees the branch adapter objects. It
        /// returns false when NotLeafeIDs holds no rows or the Compact update throws, and the
        /// caller then skips the query and the cleanup DELETEs. On Compact, the adapter's generated
        /// INSERT commands save the added rows. On SQL Server, SqlBulkCopy writes them to
        /// dbo.OA_TreeBranches.
        /// </summary>
        private bool SaveBranches()
        {
            if (NotLeafeIDs.Rows.Count == 0)
            {
                return false;
            }
            if (ActiveDatabase.isDBCompactEdition)
            {                
                try
                {
                    BranchesCeAdapter.Update(BranchesDataTable);                                            
                }
                catch(SqlCeException)
                {
                    return false;
                }
                catch (Exception)
                {
                    return false;
                }
                BranchesCeAdapter.Dispose();
                BranchesCeCommandBuilder.Dispose();                
            }
            else 
            {
                using (SqlBulkCopy bulk = new SqlBulkCopy(ActiveDatabase.DBConnection))
                {
                    // The batch size equals the row count, so all rows go in one batch.
                    bulk.BatchSize = BranchesDataTable.Rows.Count;
                    bulk.DestinationTableName = "dbo.OA_TreeBranches";
                    bulk.WriteToServer(BranchesDataTable);
                }
                BranchesAdapter.Dispose();
                BranchesCommandBuilder.Dispose();
            }
            BranchesDataTable.Clear();
            BranchesDataTable.Dispose();
            return true;
        }
        /// <summary>
        /// Loads every non-leaf account with its ParentID. It then inserts an
        /// OA_TreeBranchesIdentity row to get a new OA_TreeBranchesIdentityID and binds
        /// BranchesDataTable to the OA_TreeBranches rows of that identity. The fill gives
        /// BranchesDataTable its [ID] and [OA_TreeBranchesIdentityID] columns, in the order
        /// SaveProgenyParentIDs adds values. The command builder lets the Compact adapter generate
        /// the INSERT that SaveBranches uses.
        /// </summary>
        private void InitializeBranchIds()
        {
            MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_AccountsID],[ParentID] FROM OA_Accounts WHERE [Leaf]=0 ORDER BY [Level],[ParentID],[OA_AccountsID]", NotLeafeIDs,
                                                                   ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            string SQLQuery = "SELECT [ID],[OA_TreeBranchesIdentityID] FROM [OA_TreeBranches] WHERE [OA_TreeBranchesIdentityID]=";
            if (ActiveDatabase.isDBCompactEdition)
            {
                OA_TreeBranchesIdentityID =MyDORVOTRO_Tools.InsertIntoDB
                    ("OA_TreeBranchesIdentity", "OA_TreeBranchesIdentityID", "", "", ActiveDatabase.DBCeConnection, (SqlCeTransaction)null, ActiveDatabase.CommandTimeout);
                SQLQuery = SQLQuery + OA_TreeBranchesIdentityID.ToString();
                BranchesCeAdapter = new SqlCeDataAdapter(SQLQuery, ActiveDatabase.DBCeConnection);
                BranchesCeCommandBuilder = new SqlCeCommandBuilder(BranchesCeAdapter);
                BranchesCeAdapter.Fill(BranchesDataTable);                
            }
            else 
            {
                OA_TreeBranchesIdentityID = MyDORVOTRO_Tools.InsertIntoDB
                    ("OA_TreeBranchesIdentity", "OA_TreeBranchesIdentityID", "", "", ActiveDatabase.DBConnection, (SqlTransaction)null, ActiveDatabase.CommandTimeout);
                SQLQuery = SQLQuery + OA_TreeBranchesIdentityID.ToString();
                BranchesAdapter = new SqlDataAdapter(SQLQuery,ActiveDatabase.DBConnection);
                BranchesCommandBuilder = new SqlCommandBuilder(BranchesAdapter);
                BranchesAdapter.Fill(BranchesDataTable);
            }
        }

        /// <summary>
        /// Recursively collects ParentID and every non-leaf account below it from NotLeafeIDs. Each
        /// one goes into BranchesDataTable and onto the comma list CombineParenIDs, children before
        /// their parent. Example: 10 with non-leaf children 11 and 12, and 13 under 11, gives
        /// "13,11,12,10". Leaf accounts are not listed, yet their entries are still caught, because
        /// the queries match on an account's ParentID.
        /// </summary>
        private void SaveProgenyParentIDs(string ParentID, ref string CombineParenIDs)
        {
            DataRow[] ListDataTableDR = NotLeafeIDs.Select("[ParentID]='" + ParentID + "'");
           
            for (int i=0;i<ListDataTableDR.Length;i++)
            {
                SaveProgenyParentIDs(ListDataTableDR[i]["OA_AccountsID"].ToString(), ref CombineParenIDs);
            }
            BranchesDataTable.Rows.Add(new object[] { ParentID, OA_TreeBranchesIdentityID });

            CombineParenIDs = CombineParenIDs + (CombineParenIDs == "" ? "" : ",")+ ParentID;
        }

        /// <summary>
        /// Tells whether any row at CurrentLevel+1 has a ParentID equal to IDValue, scanning
        /// ListDataTableDR from just after StartParentIDIndex. It stops with false at the first
        /// next-level row whose ParentID exceeds IDValue, or at any deeper-level row, because the
        /// sort rules out a later match. Rows of lower levels are passed over. Example: looking for
        /// ID 5 at level 1 over level-2 ParentIDs 3 and 5 returns true at the second.
        /// </summary>
        private bool HasProgeny(DataRow[] ListDataTableDR, int IDValue, int CurrentLevel, ref int StartParentIDIndex)
        {
            int NextLevel = CurrentLevel + 1;

            for (int i=StartParentIDIndex+1;i < ListDataTableDR.Length; i++)
            {
                int TEMPParentID = int.Parse(ListDataTableDR[i]["ParentID"].ToString());
                int TEMPLevelID = int.Parse(ListDataTableDR[i]["Level"].ToString());

                // Every row examined becomes the new cursor, including the one that ends the
                // search.
                StartParentIDIndex = i;

                if (TEMPLevelID == NextLevel)
                {
                    if (TEMPParentID == IDValue)
                    {
                        return true;
                    }
                    if (TEMPParentID > IDValue)
                    {
                        return false;
                    }
                }
                else if (TEMPLevelID > NextLevel)  
                {
                    return false; 
                }
                
            }
            return false;
        }

        /// <summary>
        /// Builds the opening query: signed sums per account of Equivalent, Equivalent2, Stock and
        /// Amount. Amount is 0 when CurrenciesIDs is "-1" or "0". FillBalancesAndTurnsByID later
        /// splits each sum by sign into a debit or credit column.
        /// </summary>
        private string ConstrucesEntriesSELECTForBalances(DPCCstruct pDPCCstruct, bool ConstructByParent = false, string AllCombineParenIDs = "", bool IsStartBalance = true)
        {

            bool GlueAND = false;

            string SELECT_String = "SELECT " + (pDPCCstruct.CurrenciesIDs != "-1" && pDPCCstruct.CurrenciesIDs != "0" ?
                                                "SUM(E.Amount) AS Amount," : "0 AS Amount,")+
                                      "SUM(E.Equivalent) AS Equivalent,SUM(E.Equivalent2) AS Equivalent2,SUM(E.Stock) AS Stock ,[E].[OA_AccountsID] AS [OA_AccountsID] FROM [OA_Accounts] AS [A] RIGHT JOIN ([OA_Transactions] AS [T] RIGHT JOIN [OA_Entries] AS [E] ON [T].[OA_TransactionsID] = [E].[OA_TransactionsID]) ON [A].[OA_AccountsID] = [E].[OA_AccountsID]";

            // When the view has a filter on SQL Server, entries are limited to accounts the
            // filtered view returns, and the shared conditions join with AND. On Compact, the
            // filter text after WHERE is appended with AND on [E] only when FilterIsByAccountsID
            // is set, and the shared conditions then open their own WHERE.
            if (MySaveDataToDatabaseForList[0].WHERE_String != "")
            {
                if (ActiveDatabase.isDBCompactEdition)
                {
                    if (FilterIsByAccountsID)
                    {
                        GlueAND = false;
                        if (MySaveDataToDatabaseForList[0].WHERE_String.Substring(0, 6).ToUpper() == "WHERE ") 
                        {
                            SELECT_String = SELECT_String + " AND [E]." + MySaveDataToDatabaseForList[0].WHERE_String.Substring(6);
                        }
                    }
                }
                else 
                {
                    GlueAND = true;
                    
                    SELECT_String = SELECT_String + " WHERE [E].[OA_AccountsID] IN (SELECT [OA_AccountsID] FROM " +
                           MySaveDataToDatabaseForList[0].TableName + " " + MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String) + " )";
                }
            }

            SELECT_String = SELECT_String + ConstructEntriesWHERE(pDPCCstruct, GlueAND, IsStartBalance);

             SELECT_String = SELECT_String + " GROUP BY [E].[OA_AccountsID]";

            return SELECT_String;
        }

        /// <summary>
        /// Builds the turnover query as a UNION of one subquery per debit or credit side of Amount,
        /// Equivalent, Equivalent2 and Stock. Each subquery fills only its own column and zeros the
        /// rest, and an outer SUM groups the result per account, or per ParentID when
        /// ConstructByParent is set. Debit takes positive normal and negative reversing entries;
        /// credit takes negative normal and positive reversing entries, negated. Example: normal
        /// +300 and reversing -100 give DebitAmount 200. Normal -50 and reversing +20 give
        /// CreditAmount 30.
        /// </summary>
        private string ConstrucesEntriesSELECT(DPCCstruct pDPCCstruct, bool ConstructByParent=false, string AllCombineParenIDs = "", bool IsStartBalance = true)
        {
            string SELECT_String = "";

            SELECT_String = "SELECT SUM(DebitAmount) AS DebitAmount,SUM(CreditAmount) AS CreditAmount,SUM(DebitEquivalent) AS DebitEquivalent,SUM(CreditEquivalent) AS CreditEquivalent,";
            SELECT_String = SELECT_String + "SUM(DebitEquivalent2) AS DebitEquivalent2,SUM(CreditEquivalent2) AS CreditEquivalent2,SUM(DebitStock) AS DebitStock,";
            SELECT_String = SELECT_String + "SUM(CreditStock) AS CreditStock," + (ConstructByParent ? "ParentID" : "OA_AccountsID") + " FROM (";

            // The Amount sides are left out for "-1" and "0". The outer SUMs then see only zero
            // constants for the amount columns.
            if (pDPCCstruct.CurrenciesIDs != "-1" && pDPCCstruct.CurrenciesIDs != "0")
            {
                SELECT_String = SELECT_String + "SELECT SUM([E].[Amount]) AS DebitAmount,0 AS CreditAmount,0 AS DebitEquivalent,0 AS CreditEquivalent,0 AS DebitEquivalent2,0 AS CreditEquivalent2,0 AS DebitStock,0 AS CreditStock "
                                              + ConstrucFROM_And_WHERE("(([E].[Amount]>0 AND [E].[IsReverseEntry]=0) OR ([E].[Amount]<0 AND [E].[IsReverseEntry]<>0))", pDPCCstruct, ConstructByParent, AllCombineParenIDs, IsStartBalance) + " UNION ";

                SELECT_String = SELECT_String + "SELECT 0 AS DebitAmount,(SUM([E].[Amount]))*(-1) AS CreditAmount,0 AS DebitEquivalent,0 AS CreditEquivalent,0 AS DebitEquivalent2,0 AS CreditEquivalent2,0 AS DebitStock,0 AS CreditStock "
                                              + ConstrucFROM_And_WHERE("(([E].[Amount]<0 AND [E].[IsReverseEntry]=0) OR ([E].[Amount]>0 AND [E].[IsReverseEntry]<>0)) ", pDPCCstruct, ConstructByParent, AllCombineParenIDs, IsStartBalance) + " UNION ";
            }

            SELECT_String = SELECT_String + "SELECT 0 AS DebitAmount,0 AS CreditAmount,SUM([E].[Equivalent]) AS DebitEquivalent,0 AS CreditEquivalent,0 AS DebitEquivalent2,0 AS CreditEquivalent2,0 AS DebitStock,0 AS CreditStock "
                                          + ConstrucFROM_And_WHERE("(([E].[Equivalent]>0 AND [E].[IsReverseEntry]=0) OR ([E].[Equivalent]<0 AND [E].[IsReverseEntry]<>0))", pDPCCstruct, ConstructByParent, AllCombineParenIDs, IsStartBalance) + " UNION ";

            SELECT_String = SELECT_String + "SELECT 0 AS DebitAmount,0 AS CreditAmount,0 AS DebitEquivalent,(SUM([E].[Equivalent]))*(-1) AS CreditEquivalent,0 AS DebitEquivalent2,0 AS CreditEquivalent2,0 AS DebitStock,0 AS CreditStock "
                                          + ConstrucFROM_And_WHERE("(([E].[Equivalent]<0 AND [E].[IsReverseEntry]=0) OR ([E].[Equivalent]>0 AND [E].[IsReverseEntry]<>0))", pDPCCstruct, ConstructByParent, AllCombineParenIDs, IsStartBalance) + " UNION ";

            SELECT_String = SELECT_String + "SELECT 0 AS DebitAmount,0 AS CreditAmount,0 AS DebitEquivalent,0 AS CreditEquivalent,SUM([E].[Equivalent2]) AS DebitEquivalent2,0 AS CreditEquivalent2,0 AS DebitStock,0 AS CreditStock "
                                          + ConstrucFROM_And_WHERE("(([E].[Equivalent2]>0 AND [E].[IsReverseEntry]=0) OR ([E].[Equivalent2]<0 AND [E].[IsReverseEntry]<>0))", pDPCCstruct, ConstructByParent, AllCombineParenIDs, IsStartBalance) + " UNION ";

            SELECT_String = SELECT_String + "SELECT 0 AS DebitAmount,0 AS CreditAmount,0 AS DebitEquivalent,0 AS CreditEquivalent,0 AS DebitEquivalent2,(SUM([E].[Equivalent2]))*(-1) AS CreditEquivalent2,0 AS DebitStock,0 AS CreditStock "
                                          + ConstrucFROM_And_WHERE("(([E].[Equivalent2]<0 AND [E].[IsReverseEntry]=0) OR ([E].[Equivalent2]>0 AND [E].[IsReverseEntry]<>0))", pDPCCstruct, ConstructByParent, AllCombineParenIDs, IsStartBalance) + " UNION ";

            SELECT_String = SELECT_String + "SELECT 0 AS DebitAmount,0 AS CreditAmount,0 AS DebitEquivalent,0 AS CreditEquivalent,0 AS DebitEquivalent2,0 AS CreditEquivalent2,SUM([E].[Stock]) AS DebitStock,0 AS CreditStock "
                                          + ConstrucFROM_And_WHERE("(([E].[Stock]>0 AND [E].[IsReverseEntry]=0) OR ([E].[Stock]<0 AND [E].[IsReverseEntry]<>0))", pDPCCstruct, ConstructByParent, AllCombineParenIDs, IsStartBalance) + " UNION ";

            SELECT_String = SELECT_String + "SELECT 0 AS DebitAmount,0 AS CreditAmount,0 AS DebitEquivalent,0 AS CreditEquivalent,0 AS DebitEquivalent2,0 AS CreditEquivalent2,0 AS DebitStock,(SUM([E].[Stock]))*(-1) AS CreditStock "
                                              + ConstrucFROM_And_WHERE("(([E].[Stock]<0 AND [E].[IsReverseEntry]=0) OR ([E].[Stock]>0 AND [E].[IsReverseEntry]<>0))", pDPCCstruct, ConstructByParent, AllCombineParenIDs, IsStartBalance);
            
            // Each branch's key column comes from ConstrucFROM_And_WHERE called with the same
            // ConstructByParent value, so the outer select list and GROUP BY match it.
            SELECT_String = SELECT_String + ") AS [AA] GROUP BY [AA]." + (ConstructByParent ? "[ParentID]" : "[OA_AccountsID]");

            return SELECT_String;
        }

        /// <summary>
        /// Completes one UNION branch. It adds the key column, the FROM over accounts, transactions
        /// and entries, the side condition NecessaryWHERE and the shared filters, then groups by
        /// the key. By-parent branches are limited to the given ParentID set, which may be a list
        /// or a subquery. Account branches instead get the same view restriction as the opening
        /// query.
        /// </summary>
        private string ConstrucFROM_And_WHERE(string NecessaryWHERE, DPCCstruct pDPCCstruct, bool ConstructByParent = false, string AllCombineParenIDs = "", bool IsStartBalance = true)
        {
            string CFROM_And_WHERE0 = (ConstructByParent ? ",[A].[ParentID] AS [ParentID] " : ",[A].[OA_AccountsID] AS [OA_AccountsID]")+
                                      " FROM [OA_Accounts] AS [A] RIGHT JOIN ([OA_Transactions] AS [T] RIGHT JOIN [OA_Entries] AS [E] ON [T].[OA_TransactionsID] = [E].[OA_TransactionsID]) ON [A].[OA_AccountsID] = [E].[OA_AccountsID]";
            // The caller's entry filter applies only to period branches. It is put in parentheses
            // so an OR inside it cannot escape the AND with the side condition.
            if (!IsStartBalance && EntriesFilter_String != "")
            {
                CFROM_And_WHERE0 = CFROM_And_WHERE0 + " WHERE (" + Remove_WHERE(EntriesFilter_String) + ") AND " + NecessaryWHERE;
            }
            else
            {
                CFROM_And_WHERE0 = CFROM_And_WHERE0 + " WHERE " + NecessaryWHERE;
            }
            if (ConstructByParent)
            {
                CFROM_And_WHERE0 = CFROM_And_WHERE0 + " AND [A].[ParentID] IN (" + AllCombineParenIDs + ") ";
            }
            if (!ConstructByParent && MySaveDataToDatabaseForList[0].WHERE_String != "")
            {
                if (ActiveDatabase.isDBCompactEdition)
                {
                    if (FilterIsByAccountsID) 
                    {
                        if (MySaveDataToDatabaseForList[0].WHERE_String.Substring(0, 6).ToUpper() == "WHERE ")
                        {
                            CFROM_And_WHERE0 = CFROM_And_WHERE0 + " AND [A]." + MySaveDataToDatabaseForList[0].WHERE_String.Substring(6);
                        }
                    }
                }
                else
                {
                    CFROM_And_WHERE0 = CFROM_And_WHERE0 + " AND [A].[OA_AccountsID] IN (SELECT [OA_AccountsID] FROM " +
                    MySaveDataToDatabaseForList[0].TableName + " " + MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String) + " )";
                }
            }
            // GlueAND is true because a WHERE has always been written above.
            CFROM_And_WHERE0 = CFROM_And_WHERE0 + ConstructEntriesWHERE(pDPCCstruct, true, IsStartBalance);
            CFROM_And_WHERE0 = CFROM_And_WHERE0 + (ConstructByParent ? " GROUP BY [ParentID]" : " GROUP BY [A].[OA_AccountsID]");

            return CFROM_And_WHERE0;

        }
        /// <summary>
        /// Reads the ViewDeclaration column of the OA_Views row named ViewName. Single quotes are
        /// doubled so the name stays inside the N'...' literal, and a null ViewName counts as
        /// empty. The read uses the Compact connection and transaction.
        /// </summary>
        private string getViewDeclaration()
        {
            return MyDORVOTRO_Tools.GetValue("ViewDeclaration", "OA_Views", " ViewName =N'" + (ViewName ?? "").Replace("'", "''") + "'",
                                        ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
        }

        /// <summary>
        /// Runs the by-parent turnover query twice, first for opening values and then for the
        /// period. Each time it refills EntriesByParent and passes it to FillTurnsByParent with the
        /// matching flag. The argument goes inside IN (...), so it can be a comma list or the
        /// subquery DetectParentWithoutProgeny passes. An empty argument does nothing.
        /// </summary>
        private void GetTurnsByParent(ref DataTable ListDataTable, DPCCstruct pDPCCstruct, string AllCombineParenIDs = "")
        {
            if (AllCombineParenIDs == "")
            {
                return;
            }
            // Reset drops the columns as well as the rows, so each fill builds a fresh schema.
            EntriesByParent.Reset();
            if (ActiveDatabase.isDBCompactEdition)
            {
                MyDORVOTRO_Tools.FillDataTableFromDatabase(ConstrucesEntriesSELECT(pDPCCstruct, true, AllCombineParenIDs, true), EntriesByParent,
                    ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
            }
            else
            {
                MyDORVOTRO_Tools.FillDataTableFromDatabase(ConstrucesEntriesSELECT(pDPCCstruct, true, AllCombineParenIDs, true), EntriesByParent,
                    ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans);
            }
            FillTurnsByParent(ref ListDataTable, EntriesByParent, true, pDPCCstruct);

            EntriesByParent.Reset();
            if (ActiveDatabase.isDBCompactEdition)
            {
                MyDORVOTRO_Tools.FillDataTableFromDatabase(ConstrucesEntriesSELECT(pDPCCstruct, true, AllCombineParenIDs, false), EntriesByParent,
                    ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
            }
            else 
            {
                MyDORVOTRO_Tools.FillDataTableFromDatabase(ConstrucesEntriesSELECT(pDPCCstruct, true, AllCombineParenIDs, false), EntriesByParent,
                    ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans);
            }
            FillTurnsByParent(ref ListDataTable, EntriesByParent,false, pDPCCstruct);

        }

         /// <summary>
         /// Copies per-account opening and period sums into the account rows. The account rows and
         /// both entry tables are sorted by OA_AccountsID, so each lookup starts at the previous
         /// match and the walk stays in step. A positive opening sum goes to the debit column;
         /// anything else is negated into the credit column. Stock stays signed. HasResult is
         /// recomputed after each row is written. Example: Amount -250.5 sets Start credit balance
         /// to 250.5.
         /// </summary>
         private void FillBalancesAndTurnsByID(ref DataTable ListDataTable, DPCCstruct pDPCCstruct)
        {            
            ListDataTableDR = ListDataTable.Select("", "OA_AccountsID");

            int StartIndex = 0;
            for (int i = 0; i < EntriesForBalance.Rows.Count; i++)
            {
                int TEMPIndex = MyDORVOTRO_Tools.FindInDataTable(ListDataTableDR, "OA_AccountsID", EntriesForBalance.Rows[i]["OA_AccountsID"].ToString(), StartIndex, false);
                if (TEMPIndex > -1)
                {
                    DataRow DR_From = EntriesForBalance.Rows[i];
                    DataRow DR_To = ListDataTableDR[TEMPIndex];

                    if (MyDORVOTRO_Tools.GetDoubleValue(DR_From["Amount"].ToString(),8) > 0)
                    {
                        DR_To["Start debit balance"] = MyDORVOTRO_Tools.GetDoubleValue(DR_From["Amount"].ToString(),8);
                    }
                    else
                    {
                        DR_To["Start credit balance"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR_From["Amount"].ToString(),8) * (-1),8);
                    }
                    if (MyDORVOTRO_Tools.GetDoubleValue(DR_From["Equivalent"].ToString(),8) > 0)
                    {
                        DR_To["Start debit equivalent"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR_From["Equivalent"].ToString(),8),8);
                    }
                    else 
                    {
                        DR_To["Start credit equivalent"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR_From["Equivalent"].ToString(),8) * (-1),8);
                    }
                    if (MyDORVOTRO_Tools.GetDoubleValue(DR_From["Equivalent2"].ToString(),8) > 0)
                    {
                        DR_To["Start debit equivalent2"] = MyDORVOTRO_Tools.GetDoubleValue(DR_From["Equivalent2"].ToString(),8);
                    }
                    else 
                    {
                        DR_To["Start credit equivalent2"] = MyDORVOTRO_Tools.GetDoubleValue(DR_From["Equivalent2"].ToString(),8) * (-1);
                    }
                    DR_To["Start stock balance"] = MyDORVOTRO_Tools.GetDoubleValue(DR_From["Stock"].ToString(),8);                    
                    
                    DR_To["HasResult"] = DetectHasRezult(ListDataTableDR[TEMPIndex],pDPCCstruct);
                    StartIndex = TEMPIndex;
                }
            }
                        
            StartIndex = 0;
            // Period turnovers are already split by side in the query, so they are copied as they
            // are.
            for (int i = 0; i < Entries.Rows.Count; i++)
            {
                int TEMPIndex = MyDORVOTRO_Tools.FindInDataTable(ListDataTableDR, "OA_AccountsID", Entries.Rows[i]["OA_AccountsID"].ToString(), StartIndex, false);
                if (TEMPIndex > -1)
                {
                    DataRow DR_From = Entries.Rows[i];
                    DataRow DR_To = ListDataTableDR[TEMPIndex];
                    DR_To["Turnover debit"] = DR_From["DebitAmount"];
                    DR_To["Turnover credit"] = DR_From["CreditAmount"];                    
                    DR_To["Turnover debit equivalent"] = DR_From["DebitEquivalent"];
                    DR_To["Turnover credit equivalent"] = DR_From["CreditEquivalent"];
                    DR_To["Turnover debit equivalent2"] = DR_From["DebitEquivalent2"];
                    DR_To["Turnover credit equivalent2"] = DR_From["CreditEquivalent2"];
                    DR_To["Turnover stock debit"] = DR_From["DebitStock"];
                    DR_To["Turnover stock credit"] = DR_From["CreditStock"];
                    DR_To["HasResult"] = DetectHasRezult(ListDataTableDR[TEMPIndex], pDPCCstruct);
                    StartIndex = TEMPIndex;
                }
            }
        }

        /// <summary>
        /// For every row that DetectParentWithoutProgeny gave a ParentIDs list, sums the by-parent
        /// rows whose ParentID is in that list, rounding to 8 places at each step. Opening mode
        /// nets debit and credit onto one side; period mode writes both sums unchanged. Stock is
        /// not filled here. Example: opening debit 500 and credit 200 give Start debit balance 300.
        /// Equal sums give Start credit balance 0.
        /// </summary>
        private void FillTurnsByParent(ref DataTable ListDataTable, DataTable EntriesByParent, bool IsStartBalance, DPCCstruct pDPCCstruct)
        {

            // With no matched rows, every row keeps the values it already had.
            if (EntriesByParent.Rows.Count == 0)
            {
                return;
            }

            for (int i = 0; i < ListDataTable.Rows.Count; i++)
            {
                DataRow Dr = ListDataTable.Rows[i];
                if (Dr["ParentIDs"].ToString() != "")
                {
                    // ParentIDs holds a comma list of integer IDs, so it fits straight into the IN
                    // filter of DataTable.Select.
                    DataRow[] TempDataRowArray = EntriesByParent.Select("ParentID IN (" + Dr["ParentIDs"].ToString() + ")", "");

                    double TMPStartDebitBalance = 0;
                    double TMPStartCreditBalance = 0;
                    double TMPStartDebitEquivalent = 0;
                    double TMPStartCreditEquivalent = 0;
                    double TMPStartDebitEquivalent2 = 0;
                    double TMPStartCreditEquivalent2 = 0;
                    for (int y = 0; y < TempDataRowArray.Length; y++)
                    {
                        TMPStartDebitBalance = Math.Round(TMPStartDebitBalance + MyDORVOTRO_Tools.GetDoubleValue(TempDataRowArray[y]["DebitAmount"].ToString(),8),8);
                        TMPStartCreditBalance = Math.Round(TMPStartCreditBalance + MyDORVOTRO_Tools.GetDoubleValue(TempDataRowArray[y]["CreditAmount"].ToString(),8),8);

                        TMPStartDebitEquivalent = Math.Round(TMPStartDebitEquivalent + MyDORVOTRO_Tools.GetDoubleValue(TempDataRowArray[y]["DebitEquivalent"].ToString(),8),8);
                        TMPStartCreditEquivalent = Math.Round(TMPStartCreditEquivalent + MyDORVOTRO_Tools.GetDoubleValue(TempDataRowArray[y]["CreditEquivalent"].ToString(),8),8);

                        TMPStartDebitEquivalent2 = Math.Round(TMPStartDebitEquivalent2 + MyDORVOTRO_Tools.GetDoubleValue(TempDataRowArray[y]["DebitEquivalent2"].ToString(),8),8);
                        TMPStartCreditEquivalent2 = Math.Round(TMPStartCreditEquivalent2 + MyDORVOTRO_Tools.GetDoubleValue(TempDataRowArray[y]["CreditEquivalent2"].ToString(),8),8);

                    }

                    if (IsStartBalance)
                    {
                        if (TMPStartDebitBalance > TMPStartCreditBalance)
                        {
                            Dr["Start debit balance"] = Math.Round(TMPStartDebitBalance - TMPStartCreditBalance,8);
                        }
                        else 
                        {
                            Dr["Start credit balance"] = Math.Round(TMPStartCreditBalance - TMPStartDebitBalance,8);
                        }
                        if (TMPStartDebitEquivalent > TMPStartCreditEquivalent)
                        {
                            Dr["Start debit equivalent"] = Math.Round(TMPStartDebitEquivalent - TMPStartCreditEquivalent,8);
                        }
                        else 
                        {
                            Dr["Start credit equivalent"] = Math.Round(TMPStartCreditEquivalent - TMPStartDebitEquivalent,8);
                        }
                        if (TMPStartDebitEquivalent2 > TMPStartCreditEquivalent2)
                        {
                            Dr["Start debit equivalent2"] = Math.Round(TMPStartDebitEquivalent2 - TMPStartCreditEquivalent2,8);
                        }
                        else 
                        {
                            Dr["Start credit equivalent2"] = Math.Round(TMPStartCreditEquivalent2 - TMPStartDebitEquivalent2,8);
                        }
                    }
                    else 
                    {
                        Dr["Turnover debit"] = TMPStartDebitBalance;
                        Dr["Turnover credit"] = TMPStartCreditBalance;
                        Dr["Turnover debit equivalent"] = TMPStartDebitEquivalent;
                        Dr["Turnover credit equivalent"] = TMPStartCreditEquivalent;
                        Dr["Turnover debit equivalent2"] = TMPStartDebitEquivalent2;
                        Dr["Turnover credit equivalent2"] = TMPStartCreditEquivalent2;
                    }
                    Dr["HasResult"] = DetectHasRezult(Dr, pDPCCstruct);                
                }
            }
        
        }

        /// <summary>
        /// Finishes each row and rolls it into its parent, deepest levels first. Each row with a
        /// result gets its stock balance (only when it has an OA_ItemsID), then
        /// LastBalanceAndCorrect nets its opening and closing balances. Its values are then added
        /// to the parent row; if the parent is not in the list, the row is marked IsRoot and added
        /// to Statistics instead. A parent is reached only after all its children, so its own
        /// netting sees the full sums. Rows without a result add nothing.
        /// </summary>
        private void StartAndSumUp(ref DataTable ListDataTable, DPCCstruct pDPCCstruct)
        {
            // A temporary primary key lets Rows.Find locate a parent by ID. It is removed at the
            // end and AllowDBNull is restored, because setting a key makes the column
            // non-nullable.
            ListDataTable.PrimaryKey = new DataColumn[] { ListDataTable.Columns["OA_AccountsID"] };

            DataRow DR_To = null;
            DataRow DR_From2 = null;
            DataRow[] DRSAll = ListDataTable.Select("", "[Level],[ParentID]");

            //Hint: first parents fund at the end
            int TEMPOA_AccountsID = -1;
            for (int i = DRSAll.Length - 1; i >= 0; i--)
            {
                DR_From2 = DRSAll[i];
                if (MyDORVOTRO_Tools.GetBooleanValue(DR_From2["HasResult"].ToString()))
                {
                    // Stock balance is computed only for rows tied to an item. Other rows keep
                    // whatever value they already had.
                    if (MyDORVOTRO_Tools.GetIntValue(DR_From2["OA_ItemsID"].ToString()) != 0)
                    {
                        DR_From2["Stock balance"] = MyDORVOTRO_Tools.GetDoubleValue(DR_From2["Start stock balance"].ToString(),8) +
                                                    MyDORVOTRO_Tools.GetDoubleValue(DR_From2["Turnover stock debit"].ToString(),8) -
                                                    MyDORVOTRO_Tools.GetDoubleValue(DR_From2["Turnover stock credit"].ToString(),8);
                    }
                    LastBalanceAndCorrect(DR_From2);
                    // Rows of one parent are adjacent in the sort, so Find runs once per parent
                    // group and DR_To is reused.
                    if (TEMPOA_AccountsID != MyDORVOTRO_Tools.GetIntValue(DR_From2["ParentID"].ToString()))
                    {
                        DR_To = ListDataTable.Rows.Find(DR_From2["ParentID"].ToString());
                        TEMPOA_AccountsID = MyDORVOTRO_Tools.GetIntValue(DR_From2["ParentID"].ToString());
                    }
                    if (DR_To != null)
                    {
                        // Example: a child with Start debit 100 and another with Start credit 30
                        // leave the parent at 100 and 30. LastBalanceAndCorrect nets this to Start
                        // debit 70 when the parent is reached. Stock values are not rolled up.
                        SumToParent(DR_To, MyDORVOTRO_Tools.GetDoubleValue(DR_From2["Start debit balance"].ToString(),8),
                                     MyDORVOTRO_Tools.GetDoubleValue(DR_From2["Start credit balance"].ToString(),8),
                                     MyDORVOTRO_Tools.GetDoubleValue(DR_From2["Turnover debit"].ToString(),8), 
                                     MyDORVOTRO_Tools.GetDoubleValue(DR_From2["Turnover credit"].ToString(),8),
                                     MyDORVOTRO_Tools.GetDoubleValue(DR_From2["Start debit equivalent"].ToString(),8), 
                                     MyDORVOTRO_Tools.GetDoubleValue(DR_From2["Start credit equivalent"].ToString(),8), 
                                     MyDORVOTRO_Tools.GetDoubleValue(DR_From2["Turnover debit equivalent"].ToString(),8), 
                                     MyDORVOTRO_Tools.GetDoubleValue(DR_From2["Turnover credit equivalent"].ToString(),8), 
                                     MyDORVOTRO_Tools.GetDoubleValue(DR_From2["Start debit equivalent2"].ToString(),8), 
                                     MyDORVOTRO_Tools.GetDoubleValue(DR_From2["Start credit equivalent2"].ToString(),8), 
                                     MyDORVOTRO_Tools.GetDoubleValue(DR_From2["Turnover debit equivalent2"].ToString(),8), 
                                     MyDORVOTRO_Tools.GetDoubleValue(DR_From2["Turnover credit equivalent2"].ToString(),8), 
                                     MyDORVOTRO_Tools.GetBooleanValue(DR_From2["HasResult"].ToString()));
                    }
                    else 
                    {
                        DR_From2["IsRoot"] = true;
                        SumStatistics(DR_From2);
                    }
                }
            }
            ListDataTable.PrimaryKey = null;
            ListDataTable.Columns["OA_AccountsID"].AllowDBNull = true;
        }

        /// <summary>
        /// For amount, equivalent and equivalent2 in turn, nets opening debit and credit onto one
        /// side. It then computes closing = opening net + turnover debit - turnover credit and puts
        /// that on one side, setting the other to 0; all values are rounded to 8 places. Example:
        /// Start debit 100 and credit 30 become 70 and 0. With turnover debit 20 and credit 150,
        /// closing is 70+20-150 = -60, so Debit balance 0 and Credit balance 60. A zero net lands
        /// on the credit side.
        /// </summary>
        private void LastBalanceAndCorrect(DataRow DR_To)
        {
            if (!MyDORVOTRO_Tools.GetBooleanValue(DR_To["HasResult"].ToString()))
            {
                return;
            }
            double TMPdouble = 0;
            TMPdouble = MyDORVOTRO_Tools.GetDoubleValue(DR_To["Start debit balance"].ToString(),8) - MyDORVOTRO_Tools.GetDoubleValue(DR_To["Start credit balance"].ToString(),8);
            TMPdouble = Math.Round(TMPdouble,8);
            if (TMPdouble > 0)
            {
                DR_To["Start debit balance"] = TMPdouble;
                DR_To["Start credit balance"] = 0;
            }
            else
            {
                DR_To["Start debit balance"] = 0;
                TMPdouble = TMPdouble * (-1);
                TMPdouble = Math.Round(TMPdouble,8);
                DR_To["Start credit balance"] = TMPdouble;
            }
            TMPdouble = MyDORVOTRO_Tools.GetDoubleValue(DR_To["Start debit balance"].ToString(),8) - MyDORVOTRO_Tools.GetDoubleValue(DR_To["Start credit balance"].ToString(),8) + MyDORVOTRO_Tools.GetDoubleValue(DR_To["Turnover debit"].ToString(),8) - MyDORVOTRO_Tools.GetDoubleValue(DR_To["Turnover credit"].ToString(),8);
            TMPdouble = Math.Round(TMPdouble,8);
            if (TMPdouble > 0)
            {
                DR_To["Debit balance"] = TMPdouble;
                DR_To["Credit balance"] = 0;
            }
            else
            {
                DR_To["Debit balance"] = 0;
                TMPdouble = TMPdouble * (-1);
                TMPdouble = Math.Round(TMPdouble,8);
                DR_To["Credit balance"] = TMPdouble;
            }
            TMPdouble = MyDORVOTRO_Tools.GetDoubleValue(DR_To["Start debit equivalent"].ToString(),8) - MyDORVOTRO_Tools.GetDoubleValue(DR_To["Start credit equivalent"].ToString(),8);
            TMPdouble = Math.Round(TMPdouble,8);
            if (TMPdouble > 0)
            {
                DR_To["Start debit equivalent"] = TMPdouble;
                DR_To["Start credit equivalent"] = 0;
            }
            else
            {
                DR_To["Start debit equivalent"] = 0;
                TMPdouble = TMPdouble * (-1);
                TMPdouble = Math.Round(TMPdouble,8);
                DR_To["Start credit equivalent"] = TMPdouble;
            }
            TMPdouble = MyDORVOTRO_Tools.GetDoubleValue(DR_To["Start debit equivalent"].ToString(),8) - MyDORVOTRO_Tools.GetDoubleValue(DR_To["Start credit equivalent"].ToString(),8) + MyDORVOTRO_Tools.GetDoubleValue(DR_To["Turnover debit equivalent"].ToString(),8) - MyDORVOTRO_Tools.GetDoubleValue(DR_To["Turnover credit equivalent"].ToString(),8);
            TMPdouble = Math.Round(TMPdouble,8);
            if (TMPdouble > 0)
            {
                DR_To["Debit equivalent"] = TMPdouble;
                DR_To["Credit equivalent"] = 0;
            }
            else
            {
                DR_To["Debit equivalent"] = 0;
                TMPdouble = TMPdouble * (-1);
                TMPdouble = Math.Round(TMPdouble,8);
                DR_To["Credit equivalent"] = TMPdouble;
            }
            TMPdouble = MyDORVOTRO_Tools.GetDoubleValue(DR_To["Start debit equivalent2"].ToString(),8) - MyDORVOTRO_Tools.GetDoubleValue(DR_To["Start credit equivalent2"].ToString(),8);
            TMPdouble = Math.Round(TMPdouble,8);
            if (TMPdouble > 0)
            {
                DR_To["Start debit equivalent2"] = TMPdouble;
                DR_To["Start credit equivalent2"] = 0;
            }
            else
            {
                DR_To["Start debit equivalent2"] = 0;
                TMPdouble = TMPdouble * (-1);
                TMPdouble = Math.Round(TMPdouble,8);
                DR_To["Start credit equivalent2"] = TMPdouble;
            }
            TMPdouble = MyDORVOTRO_Tools.GetDoubleValue(DR_To["Start debit equivalent2"].ToString(),8) - MyDORVOTRO_Tools.GetDoubleValue(DR_To["Start credit equivalent2"].ToString(),8) + MyDORVOTRO_Tools.GetDoubleValue(DR_To["Turnover debit equivalent2"].ToString(),8) - MyDORVOTRO_Tools.GetDoubleValue(DR_To["Turnover credit equivalent2"].ToString(),8);
            TMPdouble = Math.Round(TMPdouble,8);
            if (TMPdouble > 0)
            {
                DR_To["Debit equivalent2"] = TMPdouble;
                DR_To["Credit equivalent2"] = 0;
            }
            else
            {
                DR_To["Debit equivalent2"] = 0;
                TMPdouble = TMPdouble * (-1);
                TMPdouble = Math.Round(TMPdouble,8);
                DR_To["Credit equivalent2"] = TMPdouble;
            }
        }

        /// <summary>
        /// Adds a root row into the single Statistics row, column by column by name, rounding to 8
        /// places. Only rows whose Nonbalance value prints as "False" count, so a null Nonbalance
        /// is left out as well.
        /// </summary>
        private void SumStatistics(DataRow DR_To)
        {        
            if (DR_To["Nonbalance"].ToString() == "False")
            {               
                for (int i = 0; i < Statistics.Columns.Count ; i++)
                {
                    Statistics.Rows[0][i] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(Statistics.Rows[0][i].ToString(),8) + MyDORVOTRO_Tools.GetDoubleValue(DR_To[Statistics.Columns[i].ColumnName].ToString(),8),8);
                }
            }
        }

        /// <summary>
        /// Adds a child's twelve opening and turnover values to the parent row, rounding to 8
        /// places, and copies the child's HasResult. StartAndSumUp calls this only with true, so a
        /// parent with no values of its own still gets processed. Closing balances are not summed
        /// here; LastBalanceAndCorrect recomputes them when the parent is reached.
        /// </summary>
        private void SumToParent(DataRow DR_To, double TMPStartDebitBalance, double TMPStartCreditBalance, double TMPTurnoverDebit, double TMPTurnoverCredit, double TMPStartDebitEquivalent, double TMPStartCreditEquivalent, double TMPTurnoverDebitEquivalent, double TMPTurnoverCreditEquivalent, double TMPStartDebitEquivalent2, double TMPStartCreditEquivalent2, double TMPTurnoverDebitEquivalent2, double TMPTurnoverCreditEquivalent2, bool HasResult)
        {       
            DR_To["Start debit balance"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR_To["Start debit balance"].ToString(),8) +  TMPStartDebitBalance,8);
            DR_To["Start credit balance"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR_To["Start credit balance"].ToString(),8) +  TMPStartCreditBalance,8);
            DR_To["Turnover debit"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR_To["Turnover debit"].ToString(),8) +  TMPTurnoverDebit,8);
            DR_To["Turnover credit"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR_To["Turnover credit"].ToString(),8) + TMPTurnoverCredit,8);
            DR_To["Start debit equivalent"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR_To["Start debit equivalent"].ToString(),8) + TMPStartDebitEquivalent,8);
            DR_To["Start credit equivalent"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR_To["Start credit equivalent"].ToString(),8) +  TMPStartCreditEquivalent,8);
            DR_To["Turnover debit equivalent"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR_To["Turnover debit equivalent"].ToString(),8) + TMPTurnoverDebitEquivalent,8);
            DR_To["Turnover credit equivalent"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR_To["Turnover credit equivalent"].ToString(),8) + TMPTurnoverCreditEquivalent,8);
            DR_To["Start debit equivalent2"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR_To["Start debit equivalent2"].ToString(),8) + TMPStartDebitEquivalent2,8);
            DR_To["Start credit equivalent2"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR_To["Start credit equivalent2"].ToString(),8) + TMPStartCreditEquivalent2,8);
            DR_To["Turnover debit equivalent2"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR_To["Turnover debit equivalent2"].ToString(),8) + TMPTurnoverDebitEquivalent2,8);
            DR_To["Turnover credit equivalent2"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR_To["Turnover credit equivalent2"].ToString(),8) + TMPTurnoverCreditEquivalent2,8);
            DR_To["HasResult"] = HasResult;            
        }

        /// <summary>
        /// When ShowZeroResults is off, deletes every row whose HasResult does not read as true.
        /// The loop runs backwards so the indexes stay valid if a deleted row leaves the collection
        /// at once. ListRefresh's AcceptChanges removes the rest.
        /// </summary>
        private void RemoveZeroResults(ref DataTable ListDataTable, DPCCstruct pDPCCstruct)
        { 
            if (!pDPCCstruct.ShowZeroResults)
            {
                for (int i=ListDataTable.Rows.Count-1; i >=0; i--)
                {
                    if (!MyDORVOTRO_Tools.GetBooleanValue(ListDataTable.Rows[i]["HasResult"].ToString()))
                    {
                        ListDataTable.Rows[i].Delete();
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether a row shows anything: true as soon as a checked column is non-zero,
        /// false otherwise. Stock columns count only when ShowStockValues is set. CurrenciesIDs
        /// then picks the set: "0" checks only the equivalent columns, "-1" only the equivalent2
        /// columns, and any other value the amount and equivalent columns, plus equivalent2 under
        /// the dual register currency license. Example: with "0", a row whose only value is
        /// Turnover debit 50 returns false.
        /// </summary>
        private bool DetectHasRezult(DataRow Dr, DPCCstruct pDPCCstruct)
        {
            bool HasResult = false;
           

            if (pDPCCstruct.ShowStockValues)
            {
                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Stock balance"].ToString(),8) != 0)
                {
                    return true;
                }
                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Turnover stock debit"].ToString(),8) != 0)
                {
                    return true;
                }
                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Turnover stock credit"].ToString(),8) != 0)
                {
                    return true;
                }
                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Start stock balance"].ToString(),8) != 0)
                {
                    return true;
                }
            }
            if (pDPCCstruct.CurrenciesIDs == "0")
            {    
                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Debit equivalent"].ToString(),8) != 0)
                {
                    return true;
                }
                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Credit equivalent"].ToString(),8) != 0)
                {
                    return true;
                }
                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Turnover debit equivalent"].ToString(),8) != 0)
                {
                    return true;
                }
                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Turnover credit equivalent"].ToString(),8) != 0)
                {
                    return true;
                }
                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Start debit equivalent"].ToString(),8) != 0)
                {
                    return true;
                }
                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Start credit equivalent"].ToString(),8) != 0)
                {
                    return true;
                }
            }
            else if (pDPCCstruct.CurrenciesIDs == "-1")
            {               
                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Debit equivalent2"].ToString(),8) != 0)
                {
                    return true;
                }
                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Credit equivalent2"].ToString(),8) != 0)
                {
                    return true;
                }
                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Turnover debit equivalent2"].ToString(),8) != 0)
                {
                    return true;
                }
                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Turnover credit equivalent2"].ToString(),8) != 0)
                {
                    return true;
                }
                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Start debit equivalent2"].ToString(),8) != 0)
                {
                    return true;
                }
                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Start credit equivalent2"].ToString(),8) != 0)
                {
                    return true;
                }
            }
            else 
            {                
                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Debit balance"].ToString(),8) != 0)
                {
                    return true;
                }
                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Credit balance"].ToString(),8) != 0)
                {
                    return true;
                }
                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Turnover debit"].ToString(),8) != 0)
                {
                    return true;
                }
                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Turnover credit"].ToString(),8) != 0)
                {
                    return true;
                }
                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Start debit balance"].ToString(),8) != 0)
                {
                    return true;
                }
                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Start credit balance"].ToString(),8) != 0)
                {
                    return true;
                }
                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Debit equivalent"].ToString(),8) != 0)
                {
                    return true;
                }
                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Credit equivalent"].ToString(),8) != 0)
                {
                    return true;
                }
                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Turnover debit equivalent"].ToString(),8) != 0)
                {
                    return true;
                }
                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Turnover credit equivalent"].ToString(),8) != 0)
                {
                    return true;
                }
                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Start debit equivalent"].ToString(),8) != 0)
                {
                    return true;
                }
                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Start credit equivalent"].ToString(),8) != 0)
                {
                    return true;
                }

                if (ActiveDatabase.LicenseType == LicenseCurrencyTypeENUM.LicenseTypeENUM_DualRegisterCurrency)
                {
                    if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Debit equivalent2"].ToString(),8) != 0)
                    {
                        return true;
                    }
                    if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Credit equivalent2"].ToString(),8) != 0)
                    {
                        return true;
                    }
                    if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Turnover debit equivalent2"].ToString(),8) != 0)
                    {
                        return true;
                    }
                    if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Turnover credit equivalent2"].ToString(),8) != 0)
                    {
                        return true;
                    }
                    if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Start debit equivalent2"].ToString(),8) != 0)
                    {
                        return true;
                    }
                    if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Start credit equivalent2"].ToString(),8) != 0)
                    {
                        return true;
                    }
                }    
            }            
          
            return HasResult;
        }    
    }
}
