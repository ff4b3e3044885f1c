/*
 * Computes an account balance list for a date: it reads accounts from the balances view and
 * per-account sums of entries, optionally converts equivalents by a cross rate, splits sums into
 * debit and credit sides and rolls results up the account tree into parents and a one-row
 * statistics table. ListFillData prepares two read descriptors and calls ListRefresh, which reuses
 * those descriptors and the stored database, so ListFillData must come first; GetDataTable wraps
 * both for a fresh table. Non-leaf accounts with no children in the list get totals from a second
 * query over all their non-leaf descendants, whose IDs are written to OA_TreeBranches under a new
 * identity row and deleted after the read. Filling, branch detection, roll-up and zero removal run
 * in that order, each reading columns the previous step wrote.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Data.SqlClient;

namespace OA_BusinessObject {

    /// <summary>
    /// Marked ComVisible so the class can be reached through COM; refresh state lives in fields
    /// that each ListRefresh overwrites, so one refresh's intermediate tables replace the previous
    /// ones.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class Balances {
        /// <summary>
        /// Database used by every query in the class; set only by ListFillData, so ListRefresh
        /// depends on it having run.
        /// </summary>
        private DataBase ActiveDatabase;
        private bool IsExternalDBTransaction;
        /// <summary>
        /// Two read descriptors: index 0 is the accounts view, index 1 the aggregated entries;
        /// ListRefresh rewrites their WHERE, ORDER BY and SELECT parts on every call.
        /// </summary>
        private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        /// <summary>
        /// Filled by ReadDataFromDatabase in the same order as the descriptors, so index 0 is the
        /// list and index 1 the entry sums.
        /// </summary>
        private DataTable[] WorkingDataTableForList;
        /// <summary>
        /// Adapters passed by ref to ReadDataFromDatabase, one for a SQL Server connection and one
        /// for a SQL Server Compact connection.
        /// </summary>
        private SqlDataAdapter DBSqlDataAdapter;
        private SqlCeDataAdapter DBCeSqlCeDataAdapter;
        private string AllCombineParenIDs;
        /// <summary>
        /// Sorted view of the list rows used for searching; FillBalancesByID sorts it by
        /// OA_AccountsID and DetectParentWithoutProgeny re-sorts it by Level and ParentID, so its
        /// order depends on which ran last.
        /// </summary>
        private DataRow[] ListDataTableDR;
        /// <summary>
        /// Adapter and command builder for writing branch rows on SQL Server Compact; created in
        /// InitializeBranchIds and disposed in SaveBranches after a successful write.
        /// </summary>
        private SqlCeDataAdapter BranchesCeAdapter;
        private SqlCeCommandBuilder BranchesCeCommandBuilder;
        /// <summary>
        /// SQL Server pair used to give BranchesDataTable its schema; the rows themselves are
        /// written by a bulk copy.
        /// </summary>
        private SqlDataAdapter BranchesAdapter;
        private SqlCommandBuilder BranchesCommandBuilder;

        /// <summary>
        /// Shared helper; its ErrorNumber, ErrorDescription and ErrorCommand are read right after a
        /// failed call to report the error.
        /// </summary>
        private GalmeBex.DORVOTRO_Tools MyDORVOTRO_Tools = new GalmeBex.DORVOTRO_Tools();
        DataTable Entries = new DataTable();
        /// <summary>
        /// Per-account sums of Amount, Equivalent, Equivalent2 and Stock from the last successful
        /// read, after any cross-rate conversion.
        /// </summary>
        public DataTable EntriesForBalance = new DataTable();
        /// <summary>
        /// Debit and credit turnovers grouped by ParentID for the branch subtrees, rebuilt by
        /// GetTurnsByParent.
        /// </summary>
        public DataTable EntriesByParent = new DataTable();
        /// <summary>
        /// One row of totals over root accounts not marked as Nonbalance; columns are created on
        /// the first refresh and the row is replaced on each later one.
        /// </summary>
        public DataTable Statistics = new DataTable();

        /// <summary>
        /// Source of the account list and the name passed to the view permission check; in Compact
        /// mode its stored declaration is inlined into the entries query.
        /// </summary>
        public string ViewName = "ViewBalances";
        public string TableName = "OA_Accounts";
        public string IDFieldName = "OA_AccountsID";

        /// <summary>
        /// Rows of branch ID and identity ID waiting to be written to OA_TreeBranches; its column
        /// order comes from the SELECT in InitializeBranchIds, and SaveProgenyParentIDs adds values
        /// in that order.
        /// </summary>
        DataTable BranchesDataTable = new DataTable();
        /// <summary>
        /// All non-leaf accounts with their ParentID, loaded when the first childless branch is
        /// found and used to walk descendants recursively.
        /// </summary>
        DataTable NotLeafeIDs = new DataTable();

        /// <summary>
        /// Получава DataTable от сметки
        /// </summary>
        /// <param name="pActiveDataBase">текущо ползваната база данни</param>
        /// <param name="pDPCC">заявка с критериите за получаване на данни</param>
        /// <param name="SELECT_TOP_RecordsCount">горна граница на броя на върнатите записи. При 0 се получават всички записи</param>
        /// <param name="Filter_String">WHERE част от SQL заявката за получаване на данни. Ако не е въведена или е въведена грешна заявка ще се използва тази съхранена в класа</param>  
        /// <param name="SORT_String">ORDER BY част от SQL заявката за получаване на данни. Ако не е въведена или е въведена грешна заявка ще се използва тази съхранена в класа</param>
        public DataTable GetDataTable(DataBase pActiveDataBase, DPCC pDPCC, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "") {
            // The bool result of ListFillData is dropped; after a failed read the returned table
            // holds the empty column structure if the retry worked, otherwise no columns at all.
            DataTable TMPDT = new DataTable();
            ListFillData(pActiveDataBase, ref TMPDT, pDPCC.Structure, SELECT_TOP_RecordsCount, Filter_String, SORT_String);
            return TMPDT;
        }

        //Първоначално попълни структурата на табличния източник, попълни го с данни от базата данни
        public bool ListFillData( DataBase pActiveDatabase, ref DataTable ListDataTable, GalmeBex.DPCCstruct pDPCCstruct, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "", bool IgnoreCheckStartDate = false) {
            // ListRefresh reads this field and the descriptor arrays built below, so any direct
            // call to ListRefresh must come after this method.
            ActiveDatabase = pActiveDatabase;

            // New arrays on every call, so no filter or SQL string from an earlier refresh carries
            // over.
            MySaveDataToDatabaseForList = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[2];
            WorkingDataTableForList = new DataTable[2];

            //Създава и попълва структурите за получаване на данните
            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

            // The entries descriptor is read only; its full SQL_SELECT_String is set by
            // ListRefresh on each refresh.
            MySaveDataToDatabaseForList[1].TableName = "OA_Entries";
            MySaveDataToDatabaseForList[1].ID_FieldName = "OA_EntriesID";
            MySaveDataToDatabaseForList[1].TableIsNotForUpdate = true;

            //и попълни данните в списъка.
            return ListRefresh(ref ListDataTable, Filter_String, SORT_String, pDPCCstruct, IgnoreCheckStartDate);
        }

        /// <summary>
        /// Първоначално изчиства и попълва структурата на табличния източник. Първоначалното попълване става с метода ListFillData
        /// </summary>
        /// <param name="ListDataTable">списъчен източник от данни</param>
        /// <param name="Filter_String">WHERE част от SQL заявката за получаване на данни. Ако не е въведена или е въведена грешна заявка ще се използва тази съхранена в класа</param>
        /// <param name="SORT_String">ORDER BY част от SQL заявката за получаване на данни. Ако не е въведена или е въведена грешна заявка ще се използва тази съхранена в класа</param>  
        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String, GalmeBex.DPCCstruct pDPCCstruct, bool IgnoreCheckStartDate = false) {
            // Reapplies filter and sort, reads accounts and entry sums, then runs conversion and
            // post-processing; it returns false only when the read fails, and in that case no
            // balance columns are computed.
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;
            // The filter passes through GetViewPermission and is stored before the entries SQL is
            // built on the next line, because ConstrucesEntriesSELECTForBalances reads this stored
            // WHERE string; swapping the two lines would build the entries query from the previous
            // filter.
            MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String);
            MySaveDataToDatabaseForList[1].SQL_SELECT_String = ConstrucesEntriesSELECTForBalances(pDPCCstruct);
            // Entries ordered by account so FillBalancesByID can merge them with the account list
            // in one forward pass.
            MySaveDataToDatabaseForList[1].ORDERBY_String = "OA_AccountsID";

            // Unless the caller skips it, a date before the accounting start date is reported as
            // an error and yields an empty list.
            if (!IgnoreCheckStartDate) {
                Tools MyTools = new Tools();
                if (!MyTools.CheckStartDate(ActiveDatabase, pDPCCstruct.Date)) {
                    ActiveDatabase.ErrorAdd(51124, "", "<T>Date</T> <d>" + pDPCCstruct.Date + "</d>\n<T>Start date</T> <d>" + MyTools.GetStartDate(ActiveDatabase) + "</d>", MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting");
                    // The filter "1=2" makes the view return no rows but keeps its columns; the
                    // entries query was built above and still runs.
                    MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                }
            }

            //Изтегля данните от базата данни
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout)) {
                //Запис на грешка при невъзможност за получаване на данните
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting");

                //Ако се получи грешка получава празен списък
                //**********************************************
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                // Retry with a filter that matches nothing and no sort, so the caller still gets
                // the column structure when the first read failed, such as with a bad filter or
                // sort string.
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";

                if (MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout)) {
                    // Only the structure reaches the caller; EntriesForBalance keeps the data of
                    // the previous refresh.
                    ListDataTable = WorkingDataTableForList[0];
                }
                // Returns false whether or not the retry succeeded.
                return false;
            } else {
                // On success both tables come from one read in descriptor order: the account list
                // and the per-account entry sums.
                ListDataTable = WorkingDataTableForList[0];
                EntriesForBalance = WorkingDataTableForList[1];
            }

            //Ако са  избрани курсови разлики го изчисява
            //**********************************************
            if (!string.IsNullOrEmpty(pDPCCstruct.CrossRateCurrency) && pDPCCstruct.CrossRateCurrency.Trim() != "" && EntriesForBalance.Rows.Count > 0) {
                // Conversion runs only when a cross-rate currency is given and there are entries;
                // otherwise equivalents stay as stored.
                Currency oCurrency = new Currency();
                double curRate = 1;
                // When no rate is found for the date, nothing is converted.
                if (oCurrency.GetRate(pDPCCstruct.Date, pDPCCstruct.CrossRateCurrency, ActiveDatabase)) {
                    // CurrenciesIDs "0" converts the Equivalent column and "-1" converts
                    // Equivalent2; any other value leaves both untouched even when a rate was
                    // found.
                    if (pDPCCstruct.CurrenciesIDs == "0") {
                        curRate = oCurrency.Rate;
                        // The rate is given per NumberOfUnits, so it is scaled to one unit: Rate
                        // 25 for 100 units gives 0.25, and an Equivalent of 10 becomes 10 / 0.25 =
                        // 40. A NumberOfUnits of 0 keeps the raw rate.
                        if (oCurrency.NumberOfUnits != 0) {
                            curRate = curRate / oCurrency.NumberOfUnits;
                        }
                        if (curRate != 0) {
                            for (int iL = 0; iL < EntriesForBalance.Rows.Count; iL++) {
                                EntriesForBalance.Rows[iL]["Equivalent"] = MyDORVOTRO_Tools.GetDoubleValue(EntriesForBalance.Rows[iL]["Equivalent"].ToString()) / curRate;
                            }
                        } else {
                            // With a zero rate the division is skipped and every Equivalent is set
                            // to 0 instead of an infinite value.
                            for (int iL = 0; iL < EntriesForBalance.Rows.Count; iL++) {
                                EntriesForBalance.Rows[iL]["Equivalent"] = 0;
                            }
                        }
                    }
                    if (pDPCCstruct.CurrenciesIDs == "-1") {
                        // Rate2 is used as is, without the per-unit scaling applied to Rate.
                        curRate = oCurrency.Rate2;
                        if (curRate != 0) {
                            for (int iL = 0; iL < EntriesForBalance.Rows.Count; iL++) {
                                EntriesForBalance.Rows[iL]["Equivalent2"] = MyDORVOTRO_Tools.GetDoubleValue(EntriesForBalance.Rows[iL]["Equivalent2"].ToString()) / curRate;
                            }
                        } else {
                            for (int iL = 0; iL < EntriesForBalance.Rows.Count; iL++) {
                                EntriesForBalance.Rows[iL]["Equivalent2"] = 0;
                            }
                        }
                    }
                }
            }

            // Prepares one empty totals row before the roll-up adds root accounts to it.
            AddStatisticsFields(pDPCCstruct);

            //Допълва данните
            //**********************************************
            FillBalancesByID(ref ListDataTable, pDPCCstruct);
            // Runs after FillBalancesByID; branch rows with no children in the list get their
            // balance from subtree turnovers here, written over the sides FillBalancesByID set.
            DetectParentWithoutProgeny(ref ListDataTable, pDPCCstruct);
            // Adds each row into its parent from the deepest level up; it depends on HasResult set
            // by the two previous steps.
            StartAndSumUp(ref ListDataTable, pDPCCstruct);
            // Runs after the roll-up so a parent that got values only from its children is kept.
            RemoveZeroResults(ref ListDataTable, pDPCCstruct);

            // Commits the edits so rows deleted by RemoveZeroResults leave the table and the rest
            // become Unchanged.
            ListDataTable.AcceptChanges();

            return true;
        }

        /// <summary>
        /// Builds the entry conditions: starting with AND when GlueAND is set, otherwise with
        /// WHERE. Delayed transactions are always excluded, as are those before the day after
        /// pDPCCstruct.Date is not met, so the whole day of the date counts whatever its time part;
        /// a Date at 15:30 still includes entries at 23:59 that day. Start balances are excluded
        /// only when IsLastBalance is false, and every caller in this class passes true.
        /// </summary>
        private string ConstructEntriesWHERE(GalmeBex.DPCCstruct pDPCCstruct, bool GlueAND, bool IsLastBalance) {
            string StrToReturn = "";

            if (GlueAND) {
                StrToReturn = " AND ";
            } else {
                StrToReturn = " WHERE ";
            }

            //Задължително записите трябва да не са отложени
            //**********************************************
            StrToReturn += " [T].[Delay]=0 ";

            //Ако не е крайно салдо, изключва началните салда
            //***********************************************************************
            if (!IsLastBalance) {
                StrToReturn += " AND [T].[IsStartBalance]=0 ";
            }

            //Въвежда ограничението по дата
            //**********************************************
            StrToReturn += " AND [T].[TransactionDate]<" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.Date.Date.AddDays(1), ActiveDatabase.isDBCompactEdition);

            //Търсене по валути
            //**********************************************
            if (MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CurrenciesIDs) != "" && pDPCCstruct.CurrenciesIDs != "0" && pDPCCstruct.CurrenciesIDs != "-1") {
                // A specific currency list filters by currency; "0" and "-1" choose equivalent
                // columns instead and apply no currency filter. Every ID list passes through
                // SafeIDList so only integers reach the SQL.
                StrToReturn = StrToReturn + " AND [E].[OA_CurrenciesID] IN (" + SafeIDList(pDPCCstruct.CurrenciesIDs) + ")";
            }

            //Търсене по центрове на разходи
            //**********************************************
            if (MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostCentreIDs) != "") {
                // Cost centre and, below, cost unit lists filter the same way when not empty.
                StrToReturn = StrToReturn + " AND [E].[OA_CostCentreID] IN (" + SafeIDList(pDPCCstruct.CostCentreIDs) + ")";
            }

            //Търсене по обекти на разходи
            //**********************************************
            if (MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostUnitIDs) != "") {
                StrToReturn = StrToReturn + " AND [E].[OA_CostUnitID] IN (" + SafeIDList(pDPCCstruct.CostUnitIDs) + ")";
            }

            return StrToReturn;
        }

        //Оставя само целочислените идентификатори от списък, разделен със запетаи
        private string SafeIDList(string IDs) {
            // Splits on commas, trims each part and keeps those that parse as a long, written back
            // in canonical form: " 3, x ,05" becomes "3,5". Parts that fail to parse are dropped
            // silently, so a list without any valid ID gives an empty string.
            System.Collections.Generic.List<string> SafeIDs = new System.Collections.Generic.List<string>();
            foreach (string ID in IDs.Split(',')) {
                long ParsedID;
                if (long.TryParse(ID.Trim(), out ParsedID)) {
                    SafeIDs.Add(ParsedID.ToString());
                }
            }
            return string.Join(",", SafeIDs);
        }

        //Допълнителните полета, които trebva da се добавят, за да се направят пресмятанията директно в списъчния източник от данни
        //*******************************************************************************************************************
        private void AddAdditionalFields(ref DataTable ListDataTable, GalmeBex.DPCCstruct pDCPWstruct) {
            // Adds the helper and debit/credit columns to a list table; if a column already
            // exists, Add throws, the catch swallows it and the columns after it are not added.
            try {
                ListDataTable.Columns.Add("ParentIDs", typeof(string));
                ListDataTable.Columns.Add("HasResult", typeof(bool));
                ListDataTable.Columns.Add("IsRoot", typeof(bool));

                ListDataTable.Columns.Add("Debit balance", typeof(double));
                ListDataTable.Columns.Add("Credit balance", typeof(double));

                ListDataTable.Columns.Add("Stock balance", typeof(double));

                ListDataTable.Columns.Add("Debit equivalent", typeof(double));
                ListDataTable.Columns.Add("Credit equivalent", typeof(double));

                ListDataTable.Columns.Add("Debit equivalent2", typeof(double));
                ListDataTable.Columns.Add("Credit equivalent2", typeof(double));
            } catch {

            }
        }

        //Създава колоните на статистиката или нулира броячите в нея
        private void AddStatisticsFields(GalmeBex.DPCCstruct pDPCCstruct) {
            // On the first call the seven columns get the same names as the list columns, because
            // the statistics sums copy values by column name.
            if (Statistics.Columns.Count == 0) {
                try {
                    Statistics.Columns.Add("Debit balance", typeof(double));
                    Statistics.Columns.Add("Credit balance", typeof(double));

                    Statistics.Columns.Add("Debit equivalent", typeof(double));
                    Statistics.Columns.Add("Credit equivalent", typeof(double));

                    Statistics.Columns.Add("Debit equivalent2", typeof(double));
                    Statistics.Columns.Add("Credit equivalent2", typeof(double));

                    Statistics.Columns.Add("Stock balance", typeof(double));
                } catch {

                }
            } else {
                // Later calls drop the old totals row but keep the columns.
                Statistics.Clear();
            }

            // A single row with all columns null, into which the roll-up accumulates.
            Statistics.Rows.Add();
        }

        //Използва се при групиране за да разбере коя сметка е нелистова
        private void DetectParentWithoutProgeny(ref DataTable ListDataTable, GalmeBex.DPCCstruct pDPCCstruct) {
            //*********************************************************************
            ListDataTableDR = ListDataTable.Select("", "[Level],[ParentID]");
            // Finds non-leaf accounts in the list with no child rows there, records them and all
            // their non-leaf descendants in ParentIDs and OA_TreeBranches, and loads turnovers for
            // those subtrees. The outer loop goes by Level then account ID and the child search by
            // Level then ParentID, so both advance in step and HasProgeny can resume where its
            // last search stopped.
            DataRow[] ListDataTableALL = ListDataTable.Select("", "[Level],[OA_AccountsID]");
            // Position in ListDataTableDR after which the next child search starts; carried across
            // calls by ref.
            int StartParentID = 0;
            AllCombineParenIDs = "";
            Tools MyTools = new Tools();
            // The branch table and identity row are created only for the first childless branch,
            // so a refresh without one writes nothing.
            bool IsFirst = true;
            //*********************************************************************
            for (int iL = 0; iL < ListDataTableALL.Length; iL++) {
                DataRow DRALL = ListDataTableALL[iL];
                // Rows whose Leaf reads as false are branch accounts that should have children in
                // the list.
                if (!MyDORVOTRO_Tools.GetBooleanValue(DRALL["Leaf"].ToString())) {
                    if (!HasProgeny(ListDataTableDR, int.Parse(DRALL["OA_AccountsID"].ToString()), int.Parse(DRALL["Level"].ToString()), ref StartParentID)) {
                        string LocalAllCombineParenIDs = "";
                        if (IsFirst) {
                            InitializeBranchIds();
                            IsFirst = false;
                        }

                        // Collects this account and every non-leaf descendant, descendants first:
                        // for 5 with non-leaf children 7 and 9, and 7 with child 11, ParentIDs
                        // becomes "11,7,9,5".
                        SaveProgenyParentIDs(DRALL["OA_AccountsID"].ToString(), ref LocalAllCombineParenIDs);

                        DRALL["ParentIDs"] = LocalAllCombineParenIDs;
                    }
                } else {
                    // For leaf rows the search start is raised to the outer loop's index iL.
                    if (iL > StartParentID) {
                        StartParentID = iL;
                    }
                }
            }

            // Writes the collected branch rows; turnovers are loaded and the temporary rows
            // removed only if that write succeeds.
            if (SaveBranches()) {
                // The branch IDs are passed as a subquery rather than a literal list, so
                // ConstrucFROM_And_WHERE puts it inside IN and the database resolves it.
                GetTurnsByParent(ref ListDataTable, pDPCCstruct, "SELECT [ID] FROM [OA_TreeBranches] WHERE [OA_TreeBranchesIdentityID]="+OA_TreeBranchesIdentityID.ToString());
                // The temporary rows for this identity are removed right after the turnovers are
                // read, first the branch rows, then their identity row.
                MyDORVOTRO_Tools.RunSQLCommand("DELETE [OA_TreeBranches] WHERE [OA_TreeBranchesIdentityID]=" + OA_TreeBranchesIdentityID.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, false, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                MyDORVOTRO_Tools.RunSQLCommand("DELETE [OA_TreeBranchesIdentity] WHERE [OA_TreeBranchesIdentityID]=" + OA_TreeBranchesIdentityID.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, false, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }

            ListDataTableALL = null;
        }

        //Записва клоните на дървото в базата данни
        private bool SaveBranches() {
            // NotLeafeIDs is filled only by InitializeBranchIds, so an empty table means no branch
            // rows were prepared.
            if (NotLeafeIDs.Rows.Count == 0) {
                return false;
            }

            if (ActiveDatabase.isDBCompactEdition) {
                try {
                    // The command builder supplies the INSERT for the added rows; any failure
                    // returns false and leaves the adapters undisposed.
                    BranchesCeAdapter.Update(BranchesDataTable);
                } catch (SqlCeException) {
                    return false;
                } catch (System.Exception) {
                    return false;
                }

                BranchesCeAdapter.Dispose();
                BranchesCeCommandBuilder.Dispose();
            } else {
                // On SQL Server the rows go in with one bulk copy whose batch holds every row,
                // matched by column position to dbo.OA_TreeBranches; exceptions here are not
                // caught by this method.
                using (System.Data.SqlClient.SqlBulkCopy SqlBulk = new SqlBulkCopy(ActiveDatabase.DBConnection)) {
                    SqlBulk.BatchSize = BranchesDataTable.Rows.Count;
                    SqlBulk.DestinationTableName = "dbo.OA_TreeBranches";
                    SqlBulk.WriteToServer(BranchesDataTable);
                }

                // On this path the adapter and builder served only to give BranchesDataTable its
                // schema.
                BranchesAdapter.Dispose();
                BranchesCommandBuilder.Dispose();
            }

            // The branch table is cleared and disposed after a successful write.
            BranchesDataTable.Clear();
            BranchesDataTable.Dispose();
            return true;
        }

        /// <summary>
        /// Identity of the OA_TreeBranchesIdentity row that tags this refresh's branch rows, so the
        /// later select and deletes touch only those rows.
        /// </summary>
        int OA_TreeBranchesIdentityID;
        /// <summary>
        /// Loads all non-leaf accounts ordered by Level, ParentID and ID, inserts a new identity
        /// row and prepares an adapter on the branch rows carrying that identity. Because the
        /// identity is new, the fill returns no rows and only gives BranchesDataTable its two
        /// columns.
        /// </summary>
        private void InitializeBranchIds() {
            MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_AccountsID],[ParentID] FROM OA_Accounts WHERE [Leaf]=0 ORDER BY [Level],[ParentID],[OA_AccountsID]", NotLeafeIDs, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            String SELECTForBranches = "SELECT [ID],[OA_TreeBranchesIdentityID] FROM [OA_TreeBranches] WHERE [OA_TreeBranchesIdentityID]=";
            if (ActiveDatabase.isDBCompactEdition) {
                OA_TreeBranchesIdentityID = MyDORVOTRO_Tools.InsertIntoDB("OA_TreeBranchesIdentity", "OA_TreeBranchesIdentityID", "", "", ActiveDatabase.DBCeConnection, (SqlCeTransaction)null, ActiveDatabase.CommandTimeout);
                SELECTForBranches += OA_TreeBranchesIdentityID.ToString();
                BranchesCeAdapter = new SqlCeDataAdapter(SELECTForBranches, ActiveDatabase.DBCeConnection);
                // The builder generates the INSERT that BranchesCeAdapter.Update uses in
                // SaveBranches.
                BranchesCeCommandBuilder = new SqlCeCommandBuilder(BranchesCeAdapter);
                BranchesCeAdapter.Fill(BranchesDataTable);
            } else {
                OA_TreeBranchesIdentityID = MyDORVOTRO_Tools.InsertIntoDB("OA_TreeBranchesIdentity", "OA_TreeBranchesIdentityID", "", "", ActiveDatabase.DBConnection, (SqlTransaction)null, ActiveDatabase.CommandTimeout);
                SELECTForBranches += OA_TreeBranchesIdentityID.ToString();
                BranchesAdapter = new SqlDataAdapter(SELECTForBranches, ActiveDatabase.DBConnection);
                BranchesCommandBuilder = new SqlCommandBuilder(BranchesAdapter);
                BranchesAdapter.Fill(BranchesDataTable);
            }
        }

        //Използва се при групиране за да разбере коя сметка е нелистова
        private void SaveProgenyParentIDs(string ParentID, ref string CombineParenIDs) {
            // Direct non-leaf children of ParentID, taken from the full account table rather than
            // from the filtered list.
            DataRow[] DRAS = NotLeafeIDs.Select("[ParentID]='" + ParentID + "'");

            for (int ill = 0; ill < DRAS.Length; ill++) {
                SaveProgenyParentIDs(DRAS[ill]["OA_AccountsID"].ToString(), ref CombineParenIDs);
            }

            // Post-order: every child subtree is added before the account itself, and each row
            // holds the ID and the identity in BranchesDataTable's column order.
            BranchesDataTable.Rows.Add(ParentID, OA_TreeBranchesIdentityID);
            // Appends with a comma except before the first ID.
            CombineParenIDs = CombineParenIDs + ((CombineParenIDs == "") ? "" : ",") + ParentID;
        }

        //Използва се при групиране за да разбере коя сметка е нелистова
        private bool HasProgeny(DataRow[] ListDataTableDR, int IDValue, int CurrentLevel, ref int StartParentIDIndex) {
            // Searches ListDataTableDR, sorted by Level then ParentID, for a row one level below
            // CurrentLevel whose ParentID is IDValue. Callers visit accounts by Level then ID, so
            // the children of later accounts lie further ahead in the same order and the scan
            // resumes after the last position instead of starting over.
            int ProgenyLevel = CurrentLevel + 1;
            for (int iL = StartParentIDIndex + 1; iL < ListDataTableDR.Length; iL++) {
                int ParentID = int.Parse(ListDataTableDR[iL]["ParentID"].ToString());

                int LevelParentID = int.Parse(ListDataTableDR[iL]["Level"].ToString());

                // Each visited row becomes the resume point unless the scan stops on a row that
                // may belong to a later account.
                StartParentIDIndex = iL;

                // Rows at lower levels are passed over; at the child level, sorting by ParentID
                // means a larger ParentID ends the search.
                if (LevelParentID == ProgenyLevel) {
                    if (ParentID == IDValue) {
                        return true;
                    } else if (ParentID > IDValue) {
                        // Steps back one so the next search sees this row again: looking for 10
                        // and meeting ParentID 12 leaves the index just before that row, ready for
                        // account 12.
                        StartParentIDIndex = iL - 1;
                        return false;
                    }
                } else if (LevelParentID > ProgenyLevel) {
                    // A deeper level means every possible child row at the searched level has been
                    // passed.
                    StartParentIDIndex = iL - 1;
                    return false;
                }
            }

            // Reaching the end of the rows means no child exists.
            return false;
        }

        //Конструира SELECT SQL заявката
        private string ConstrucesEntriesSELECTForBalances(GalmeBex.DPCCstruct pDPCCstruct, bool ConstructByParent = false, string AllCombineParenIDs = "", bool IsLastBalance = true) {
            // Builds the entries query for the account list: one row per account with the net sums
            // of Amount, Equivalent, Equivalent2 and Stock. Amount is summed only when
            // CurrenciesIDs is neither "0" nor "-1"; for those two it is a constant 0.
            bool MustAddFROMPart = false;

            string StrToReturn = "SELECT " + ((pDPCCstruct.CurrenciesIDs != "-1" && pDPCCstruct.CurrenciesIDs != "0") ? "SUM(E.Amount) AS Amount," : "0 AS Amount,") + "SUM(E.Equivalent) AS Equivalent,SUM(E.Equivalent2) AS Equivalent2,SUM(E.Stock) AS Stock ,[E].[OA_AccountsID] AS [OA_AccountsID] FROM [OA_Accounts] AS [A] RIGHT JOIN ([OA_Transactions] AS [T] RIGHT JOIN [OA_Entries] AS [E] ON [T].[OA_TransactionsID] = [E].[OA_TransactionsID]) ON [A].[OA_AccountsID] = [E].[OA_AccountsID]";

            // On SQL Server the accounts are limited to those the filtered view returns, using the
            // WHERE string stored in descriptor 0; on Compact no such limit is added and sums for
            // all accounts are read.
            if (MySaveDataToDatabaseForList[0].WHERE_String != "" && !ActiveDatabase.isDBCompactEdition) {
                MustAddFROMPart = true;
                StrToReturn = StrToReturn + " WHERE [E].[OA_AccountsID] IN (SELECT [OA_AccountsID] FROM ";
                StrToReturn = StrToReturn + " " + MySaveDataToDatabaseForList[0].TableName + " " + MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String) + " )";
            }

            // The entry conditions start with AND after the subquery, otherwise with WHERE.
            StrToReturn += ConstructEntriesWHERE(pDPCCstruct, MustAddFROMPart, IsLastBalance);
            StrToReturn += " GROUP BY [E].[OA_AccountsID]";

            return StrToReturn;
        }

        //Конструира SELECT SQL заявката
        private string ConstrucesEntriesSELECT(GalmeBex.DPCCstruct pDPCCstruct, bool ConstructByParent = false, string AllCombineParenIDs = "", bool IsLastBalance = true) {
            // Builds a query returning debit and credit turnovers per account, or per ParentID
            // when ConstructByParent is set. Each inner SELECT sums only the positive or only the
            // negative values of one column, taking ABS of the negative sum, and fills the rest
            // with zeros; the outer query adds the parts per group. Entries of 100, -30 and 50 on
            // one account give DebitEquivalent 150 and CreditEquivalent 30.
            string StrToReturn = "";

            StrToReturn =
                "SELECT " +
                "SUM(DebitAmount) AS DebitAmount," +
                "SUM(CreditAmount) AS CreditAmount," +
                "SUM(DebitEquivalent) AS DebitEquivalent," +
                "SUM(CreditEquivalent) AS CreditEquivalent," +
                "SUM(DebitEquivalent2) AS DebitEquivalent2," +
                "SUM(CreditEquivalent2) AS CreditEquivalent2," +
                "SUM(DebitStock) AS DebitStock," +
                "SUM(CreditStock) AS CreditStock," +
                ((ConstructByParent) ? "ParentID" : "OA_AccountsID") +
                " FROM (";
            //*************************************************
            if (pDPCCstruct.CurrenciesIDs != "-1" && pDPCCstruct.CurrenciesIDs != "0") {
                // Amount turnovers are included under the same rule as in
                // ConstrucesEntriesSELECTForBalances: not for "0" or "-1".
                StrToReturn =
                StrToReturn +
                    "SELECT " +
                        "SUM([E].[Amount]) AS DebitAmount," +
                        "0 AS CreditAmount," +
                        "0 AS DebitEquivalent," +
                        "0 AS CreditEquivalent," +
                        "0 AS DebitEquivalent2," +
                        "0 AS CreditEquivalent2," +
                        "0 AS DebitStock,0 AS CreditStock " +
                    ConstrucFROM_And_WHERE("[E].[Amount]>0", pDPCCstruct, ConstructByParent, AllCombineParenIDs, IsLastBalance) +
                    " UNION ";
                //*************************************************
                StrToReturn =
                StrToReturn +
                    "SELECT " +
                        "0 AS DebitAmount," +
                        "ABS(SUM([E].[Amount])) AS CreditAmount," +
                        "0 AS DebitEquivalent," +
                        "0 AS CreditEquivalent," +
                        "0 AS DebitEquivalent2," +
                        "0 AS CreditEquivalent2," +
                        "0 AS DebitStock," +
                        "0 AS CreditStock " +
                    ConstrucFROM_And_WHERE("[E].[Amount]<0", pDPCCstruct, ConstructByParent, AllCombineParenIDs, IsLastBalance) +
                    " UNION ";
            }
            //*************************************************
            StrToReturn =
            StrToReturn +
                "SELECT " +
                    "0 AS DebitAmount," + "0 AS CreditAmount," +
                    "SUM([E].[Equivalent]) AS DebitEquivalent," +
                    "0 AS CreditEquivalent," +
                    "0 AS DebitEquivalent2," +
                    "0 AS CreditEquivalent2," +
                    "0 AS DebitStock," +
                    "0 AS CreditStock " +
                ConstrucFROM_And_WHERE("[E].[Equivalent]>0", pDPCCstruct, ConstructByParent, AllCombineParenIDs, IsLastBalance) +
                " UNION ";
            //*************************************************
            StrToReturn =
            StrToReturn +
                "SELECT " +
                    "0 AS DebitAmount," +
                    "0 AS CreditAmount," +
                    "0 AS DebitEquivalent," +
                    "ABS(SUM([E].[Equivalent])) AS CreditEquivalent," +
                    "0 AS DebitEquivalent2," +
                    "0 AS CreditEquivalent2," +
                    "0 AS DebitStock," +
                    "0 AS CreditStock " +
                ConstrucFROM_And_WHERE("[E].[Equivalent]<0", pDPCCstruct, ConstructByParent, AllCombineParenIDs, IsLastBalance) +
                " UNION ";
            //*************************************************
            StrToReturn =
            StrToReturn +
                "SELECT " +
                    "0 AS DebitAmount," +
                    "0 AS CreditAmount," +
                    "0 AS DebitEquivalent," +
                    "0 AS CreditEquivalent," +
                    "SUM([E].[Equivalent2]) AS DebitEquivalent2," +
                    "0 AS CreditEquivalent2," +
                    "0 AS DebitStock," +
                    "0 AS CreditStock " +
                ConstrucFROM_And_WHERE("[E].[Equivalent2]>0", pDPCCstruct, ConstructByParent, AllCombineParenIDs, IsLastBalance) +
                " UNION ";
            //*************************************************
            StrToReturn =
            StrToReturn +
                "SELECT " +
                    "0 AS DebitAmount," +
                    "0 AS CreditAmount," +
                    "0 AS DebitEquivalent," +
                    "0 AS CreditEquivalent," +
                    "0 AS DebitEquivalent2," +
                    "ABS(SUM([E].[Equivalent2])) AS CreditEquivalent2," +
                    "0 AS DebitStock," +
                    "0 AS CreditStock " +
                ConstrucFROM_And_WHERE("[E].[Equivalent2]<0", pDPCCstruct, ConstructByParent, AllCombineParenIDs, IsLastBalance) +
                " UNION ";
            //*************************************************
            StrToReturn =
            StrToReturn +
                "SELECT " +
                    "0 AS DebitAmount," +
                    "0 AS CreditAmount," +
                    "0 AS DebitEquivalent," +
                    "0 AS CreditEquivalent," +
                    "0 AS DebitEquivalent2," +
                    "0 AS CreditEquivalent2," +
                    "SUM([E].[Stock]) AS DebitStock," +
                    "0 AS CreditStock " +
                ConstrucFROM_And_WHERE("[E].[Stock]>0", pDPCCstruct, ConstructByParent, AllCombineParenIDs, IsLastBalance) +
                " UNION ";
            //*************************************************
            StrToReturn =
            StrToReturn +
                "SELECT " +
                    "0 AS DebitAmount," +
                    "0 AS CreditAmount," +
                    "0 AS DebitEquivalent," +
                    "0 AS CreditEquivalent," +
                    "0 AS DebitEquivalent2," +
                    "0 AS CreditEquivalent2," +
                    "0 AS DebitStock," +
                    "ABS(SUM([E].[Stock])) AS CreditStock " +
                ConstrucFROM_And_WHERE("[E].[Stock]<0", pDPCCstruct, ConstructByParent, AllCombineParenIDs, IsLastBalance);
            //*************************************************

            StrToReturn =
            StrToReturn +
                ") AS [AA] GROUP BY [AA]." + ((ConstructByParent) ? "[ParentID]" : "[OA_AccountsID]") +
                " ORDER BY [AA]." + ((ConstructByParent) ? "[ParentID]" : "[OA_AccountsID]");

            // The outer query groups and orders by the same key, giving one row per account or
            // parent.
            return StrToReturn;
        }

        //Част от конструирането на SELECT заявката
        private string ConstrucFROM_And_WHERE(string NecessaryWHERE, GalmeBex.DPCCstruct pDPCCstruct, bool ConstructByParent = false, string AllCombineParenIDs = "", bool IsLastBalance = true) {
            // Builds the FROM and WHERE part of one inner SELECT: key column, join of accounts,
            // transactions and entries, the sign condition in NecessaryWHERE, then either the
            // parent restriction or the accounts view restriction, then the common entry
            // conditions.
            string StrToReturn = ((ConstructByParent) ? ",[A].[ParentID] AS [ParentID] " : ",[A].[OA_AccountsID] AS [OA_AccountsID]") + " FROM [OA_Accounts] AS [A] RIGHT JOIN ([OA_Transactions] AS [T] RIGHT JOIN [OA_Entries] AS [E] ON [T].[OA_TransactionsID] = [E].[OA_TransactionsID]) ON [A].[OA_AccountsID] = [E].[OA_AccountsID]";

            StrToReturn += " WHERE " + NecessaryWHERE;

            if (ConstructByParent) {
                // AllCombineParenIDs goes inside IN unchanged; GetTurnsByParent passes a SELECT
                // over OA_TreeBranches, so this keeps entries whose account's parent is one of the
                // saved branch IDs.
                StrToReturn += " AND [A].[ParentID] IN (" + AllCombineParenIDs + ") ";
            }

            // The view restriction applies only to per-account queries; per-parent queries rely on
            // the branch IDs alone.
            if (!ConstructByParent && MySaveDataToDatabaseForList[0].WHERE_String != "") {
                StrToReturn += " AND [A].[OA_AccountsID] IN (SELECT [OA_AccountsID] FROM ";
                if (ActiveDatabase.isDBCompactEdition) {
                    // On Compact the stored view text is placed inline as a derived table named
                    // after the view, so the WHERE string can refer to its columns as it would to
                    // the view.
                    StrToReturn = StrToReturn + " (" + getViewDeclaration() + ") AS " + MySaveDataToDatabaseForList[0].TableName + " " + MySaveDataToDatabaseForList[0].WHERE_String;
                    StrToReturn = StrToReturn + " )";
                } else {
                    StrToReturn = StrToReturn + " " + MySaveDataToDatabaseForList[0].TableName + " " + MySaveDataToDatabaseForList[0].WHERE_String;
                    StrToReturn = StrToReturn + " )";
                }
            }

            // Always glued with AND because the WHERE keyword is already written above.
            StrToReturn += ConstructEntriesWHERE(pDPCCstruct, true, IsLastBalance);

            // Grouping matches the key column chosen at the start of this part.
            StrToReturn += ((ConstructByParent) ? " GROUP BY [ParentID]" : " GROUP BY [A].[OA_AccountsID]");

            return StrToReturn;
        }

        /// <summary>
        /// Reads the stored declaration of ViewName from OA_Views over the Compact connection;
        /// single quotes in the name are doubled for the SQL literal.
        /// </summary>
        private string getViewDeclaration() {
            return MyDORVOTRO_Tools.GetValue("ViewDeclaration", "OA_Views", " ViewName =N'" + (ViewName ?? "").Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
        }

        //Получава оборотите по AllCombineParenIDs
        private void GetTurnsByParent(ref DataTable ListDataTable, GalmeBex.DPCCstruct pDPCCstruct, string AllCombineParenIDs = "") {
            // Reset drops both rows and columns, so the fill builds the schema again from the
            // per-parent query.
            EntriesByParent.Reset();

            if (ActiveDatabase.isDBCompactEdition) {
                MyDORVOTRO_Tools.FillDataTableFromDatabase(ConstrucesEntriesSELECT(pDPCCstruct, true, AllCombineParenIDs), EntriesByParent, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
            } else {
                MyDORVOTRO_Tools.FillDataTableFromDatabase(ConstrucesEntriesSELECT(pDPCCstruct, true, AllCombineParenIDs), EntriesByParent, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans);
            }

            // With IsLastBalance true the netted balances are written into the branch rows.
            FillTurnsByParent(ref ListDataTable, EntriesByParent, true, pDPCCstruct);
        }

        //пълни първичните данни по сметка
        private void FillBalancesByID(ref DataTable ListDataTable, GalmeBex.DPCCstruct pDPCCstruct) {
            // Copies each account's entry sums into the list rows matched by OA_AccountsID. Both
            // sides are sorted by account ID, so each search starts at the last match and the pass
            // stays linear; entries for accounts not in the list are skipped.
            ListDataTableDR = ListDataTable.Select("", "OA_AccountsID");

            int SearchFrom = 0;
            for (int iListEntries = 0; iListEntries < EntriesForBalance.Rows.Count; iListEntries++) {
                DataRow DRListEntries = EntriesForBalance.Rows[iListEntries];
                int InDRPos = MyDORVOTRO_Tools.FindInDataTable(ListDataTableDR, "OA_AccountsID", DRListEntries["OA_AccountsID"].ToString(), SearchFrom, false);
                if (InDRPos > -1) {
                    DataRow DRActual = ListDataTableDR[InDRPos];

                    // A positive sum goes to debit; zero or negative goes to credit as its
                    // absolute value rounded to 8 places. Amount -250 gives Credit balance 250 and
                    // leaves Debit balance as it was.
                    if (MyDORVOTRO_Tools.GetDoubleValue(DRListEntries["Amount"].ToString()) > 0) {
                        DRActual["Debit balance"] = MyDORVOTRO_Tools.GetDoubleValue(DRListEntries["Amount"].ToString());
                    } else {
                        DRActual["Credit balance"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DRListEntries["Amount"].ToString()) * -1, 8);
                    }

                    if (MyDORVOTRO_Tools.GetDoubleValue(DRListEntries["Equivalent"].ToString()) > 0) {
                        DRActual["Debit equivalent"] = MyDORVOTRO_Tools.GetDoubleValue(DRListEntries["Equivalent"].ToString());
                    } else {
                        DRActual["Credit equivalent"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DRListEntries["Equivalent"].ToString()) * -1, 8);
                    }

                    if (MyDORVOTRO_Tools.GetDoubleValue(DRListEntries["Equivalent2"].ToString()) > 0) {
                        DRActual["Debit equivalent2"] = MyDORVOTRO_Tools.GetDoubleValue(DRListEntries["Equivalent2"].ToString());
                    } else {
                        DRActual["Credit equivalent2"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DRListEntries["Equivalent2"].ToString()) * -1, 8);
                    }

                    // Stock is kept with its sign in one column rather than split.
                    DRActual["Stock balance"] = MyDORVOTRO_Tools.GetDoubleValue(DRListEntries["Stock"].ToString());

                    if (MyDORVOTRO_Tools.GetDoubleValue(DRListEntries["Stock"].ToString()) != 0) {
                        // Unit costs divide each sum by the stock, keeping signs: Amount -250 and
                        // Stock 10 give Unit cost -25. They are skipped for zero stock to avoid
                        // dividing by zero.
                        DRActual["Unit cost"] = MyDORVOTRO_Tools.GetDoubleValue(DRListEntries["Amount"].ToString()) / MyDORVOTRO_Tools.GetDoubleValue(DRListEntries["Stock"].ToString());
                        DRActual["Unit cost by equivalent"] = MyDORVOTRO_Tools.GetDoubleValue(DRListEntries["Equivalent"].ToString()) / MyDORVOTRO_Tools.GetDoubleValue(DRListEntries["Stock"].ToString());
                        DRActual["Unit cost by equivalent2"] = MyDORVOTRO_Tools.GetDoubleValue(DRListEntries["Equivalent2"].ToString()) / MyDORVOTRO_Tools.GetDoubleValue(DRListEntries["Stock"].ToString());
                    }

                    // HasResult is set from the values just written, under the currency mode of
                    // pDPCCstruct.
                    DRActual["HasResult"] = DetectHasRezult(ListDataTableDR[InDRPos], pDPCCstruct);

                    // The next search starts at this row, since later entries belong to accounts
                    // at or after it.
                    SearchFrom = InDRPos;
                }
            }
        }

        /// <summary>
        /// Nets per-parent turnovers into the branch rows that have ParentIDs. For each such row it
        /// adds up the EntriesByParent rows whose ParentID is in its list and writes the difference
        /// to the debit or the credit side: debit turnovers 200 and 100 against credit 120 give
        /// Debit balance 180.
        /// </summary>
        private void FillTurnsByParent(ref DataTable ListDataTable, DataTable EntriesByParent, bool IsLastBalance, GalmeBex.DPCCstruct pDPCCstruct) {
            // Nothing to do when the query returned no rows; branch rows keep their earlier
            // values.
            if (EntriesByParent.Rows.Count == 0) {
                return;
            }

            // ParentID is unique after the GROUP BY, so it can serve as primary key.
            EntriesByParent.PrimaryKey = new DataColumn[] { EntriesByParent.Columns["ParentID"] };

            for (int iL = 0; iL < ListDataTable.Rows.Count; iL++) {
                DataRow DR = ListDataTable.Rows[iL];
                // ParentIDs is set only by DetectParentWithoutProgeny; a null converts to an empty
                // string, so other rows are skipped.
                if (DR["ParentIDs"].ToString() != "") {
                    // ParentIDs is a comma list of account IDs, used directly inside a DataTable
                    // filter expression.
                    DataRow[] DRAS = EntriesByParent.Select("ParentID IN (" + DR["ParentIDs"].ToString() + ")", "");
                    double TMPDebitBalance = 0;
                    double TMPCreditBalance = 0;

                    double TMPDebitEquivalent = 0;
                    double TMPCreditEquivalent = 0;

                    double TMPDebitEquivalent2 = 0;
                    double TMPCreditEquivalent2 = 0;

                    // Each running sum is rounded to 8 places at every step to limit floating
                    // point drift.
                    for (int iS = 0; iS < DRAS.Length; iS++) {
                        TMPDebitBalance = Math.Round(TMPDebitBalance + MyDORVOTRO_Tools.GetDoubleValue(DRAS[iS]["DebitAmount"].ToString()), 8);
                        TMPCreditBalance = Math.Round(TMPCreditBalance + MyDORVOTRO_Tools.GetDoubleValue(DRAS[iS]["CreditAmount"].ToString()), 8);

                        TMPDebitEquivalent = Math.Round(TMPDebitEquivalent + MyDORVOTRO_Tools.GetDoubleValue(DRAS[iS]["DebitEquivalent"].ToString()), 8);
                        TMPCreditEquivalent = Math.Round(TMPCreditEquivalent + MyDORVOTRO_Tools.GetDoubleValue(DRAS[iS]["CreditEquivalent"].ToString()), 8);

                        TMPDebitEquivalent2 = Math.Round(TMPDebitEquivalent2 + MyDORVOTRO_Tools.GetDoubleValue(DRAS[iS]["DebitEquivalent2"].ToString()), 8);
                        TMPCreditEquivalent2 = Math.Round(TMPCreditEquivalent2 + MyDORVOTRO_Tools.GetDoubleValue(DRAS[iS]["CreditEquivalent2"].ToString()), 8);
                    }

                    // Equal totals go to credit as 0; only one side is written and the other keeps
                    // its earlier value.
                    if (IsLastBalance) {
                        if (TMPDebitBalance > TMPCreditBalance) {
                            DR["Debit balance"] = Math.Round(TMPDebitBalance - TMPCreditBalance, 8);
                        } else {
                            DR["Credit balance"] = Math.Round(TMPCreditBalance - TMPDebitBalance, 8);
                        }

                        if (TMPDebitEquivalent > TMPCreditEquivalent) {
                            DR["Debit equivalent"] = Math.Round(TMPDebitEquivalent - TMPCreditEquivalent, 8);
                        } else {
                            DR["Credit equivalent"] = Math.Round(TMPCreditEquivalent - TMPDebitEquivalent, 8);
                        }

                        if (TMPDebitEquivalent2 > TMPCreditEquivalent2) {
                            DR["Debit equivalent2"] = Math.Round(TMPDebitEquivalent2 - TMPCreditEquivalent2, 8);
                        } else {
                            DR["Credit equivalent2"] = Math.Round(TMPCreditEquivalent2 - TMPDebitEquivalent2, 8);
                        }
                    }

                    // HasResult is recomputed from the netted values.
                    DR["HasResult"] = DetectHasRezult(DR, pDPCCstruct);
                }
            }
        }

        //Вдига стойностите до коренната сметка и  ги събира
        private void StartAndSumUp(ref DataTable ListDataTable, GalmeBex.DPCCstruct pDPCCstruct) {
            // Adds every row that has a result into its parent, going from the last row in Level,
            // ParentID order back to the first, so deeper rows reach their parents before those
            // parents are netted and passed up. Rows whose parent is not in the list are marked
            // IsRoot and added to Statistics. Leaves with Debit 100 and Credit 30 under P give P
            // Debit 100 and Credit 30, which P nets to Debit 70 on its turn. The key lets
            // Rows.Find locate parents.
            ListDataTable.PrimaryKey = new DataColumn[] { ListDataTable.Columns["OA_AccountsID"] };

            DataRow DR_FindParent = null;
            DataRow DR_Next = null;
            DataRow[] DRAS = ListDataTable.Select("", "[Level],[ParentID]");
            // Last ParentID looked up; rows with the same parent are adjacent in this order, so
            // the parent is found once per group and a null result is reused too.
            int TMPOAAID = -1;
            for (int iL = DRAS.Length - 1; iL >= 0; iL--) {
                DR_Next = DRAS[iL];

                // Rows without a result are neither netted nor passed to a parent.
                if (MyDORVOTRO_Tools.GetBooleanValue(DR_Next["HasResult"].ToString())) {
                    // Nets first so the parent receives one side per column instead of the gross
                    // pair.
                    BalanceAndCorrect(DR_Next);
                    if (TMPOAAID != MyDORVOTRO_Tools.GetIntValue(DR_Next["ParentID"].ToString())) {
                        DR_FindParent = ListDataTable.Rows.Find(DR_Next["ParentID"].ToString());
                        TMPOAAID = MyDORVOTRO_Tools.GetIntValue(DR_Next["ParentID"].ToString());
                    }

                    if (DR_FindParent != null) {
                        // Stock balance is not passed up to the parent.
                        SumToParent(DR_FindParent,
                            MyDORVOTRO_Tools.GetDoubleValue(DR_Next["Debit balance"].ToString()),
                            MyDORVOTRO_Tools.GetDoubleValue(DR_Next["Credit balance"].ToString()),
                            MyDORVOTRO_Tools.GetDoubleValue(DR_Next["Debit equivalent"].ToString()),
                            MyDORVOTRO_Tools.GetDoubleValue(DR_Next["Credit equivalent"].ToString()),
                            MyDORVOTRO_Tools.GetDoubleValue(DR_Next["Debit equivalent2"].ToString()),
                            MyDORVOTRO_Tools.GetDoubleValue(DR_Next["Credit equivalent2"].ToString()),
                            MyDORVOTRO_Tools.GetBooleanValue(DR_Next["HasResult"].ToString())
                            );
                    } else {
                        // Statistics get the netted values of root rows only, which already
                        // include their descendants.
                        DR_Next["IsRoot"] = true;

                        /*Обобщава данните за статистиката*/
                        SumBalanceStatistics(DR_Next);
                    }
                }
            }

            // The key is removed afterwards, and AllowDBNull set to true lifts the non-null rule
            // the key put on the ID column.
            ListDataTable.PrimaryKey = null;
            ListDataTable.Columns["OA_AccountsID"].AllowDBNull = true;
        }

        //Коригира стойностите в една сметка
        private void BalanceAndCorrect(DataRow DR_To) {
            // Replaces each debit/credit pair with its net: a positive difference stays on debit,
            // otherwise credit gets the absolute value rounded to 8 places and debit becomes 0.
            // Debit 70.5 and Credit 100 become Debit 0 and Credit 29.5. Rows without HasResult are
            // left untouched.
            if (!MyDORVOTRO_Tools.GetBooleanValue(DR_To["HasResult"].ToString())) {
                return;
            }

            double TMPBalance = 0;
            TMPBalance = MyDORVOTRO_Tools.GetDoubleValue(DR_To["Debit balance"].ToString()) - MyDORVOTRO_Tools.GetDoubleValue(DR_To["Credit balance"].ToString());
            if (TMPBalance > 0) {
                DR_To["Debit balance"] = TMPBalance;
                DR_To["Credit balance"] = 0;
            } else {
                DR_To["Debit balance"] = 0;
                TMPBalance = TMPBalance * -1;
                TMPBalance = Math.Round(TMPBalance, 8);
                DR_To["Credit balance"] = TMPBalance;
            }

            TMPBalance = MyDORVOTRO_Tools.GetDoubleValue(DR_To["Debit equivalent"].ToString()) - MyDORVOTRO_Tools.GetDoubleValue(DR_To["Credit equivalent"].ToString());
            if (TMPBalance > 0) {
                DR_To["Debit equivalent"] = TMPBalance;
                DR_To["Credit equivalent"] = 0;
            } else {
                DR_To["Debit equivalent"] = 0;
                TMPBalance = TMPBalance * -1;
                TMPBalance = Math.Round(TMPBalance, 8);
                DR_To["Credit equivalent"] = TMPBalance;
            }

            TMPBalance = MyDORVOTRO_Tools.GetDoubleValue(DR_To["Debit equivalent2"].ToString()) - MyDORVOTRO_Tools.GetDoubleValue(DR_To["Credit equivalent2"].ToString());
            if (TMPBalance > 0) {
                DR_To["Debit equivalent2"] = TMPBalance;
                DR_To["Credit equivalent2"] = 0;
            } else {
                DR_To["Debit equivalent2"] = 0;
                TMPBalance = TMPBalance * -1;
                TMPBalance = Math.Round(TMPBalance, 8);
                DR_To["Credit equivalent2"] = TMPBalance;
            }
        }

        //Обобщава данните за статистиката
        private void SumStatistics(ref DataTable ListDataTable, int ListDataTable_RowIndex) {
            // Adds a list row, chosen by index, into the totals column by column, matching column
            // names; only rows whose Nonbalance reads "False" count, so a null Nonbalance is left
            // out as well.
            if (ListDataTable.Rows[ListDataTable_RowIndex]["Nonbalance"].ToString() == "False") {
                for (int iC = 0; iC < Statistics.Columns.Count; iC++) {
                    Statistics.Rows[0][iC] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(Statistics.Rows[0][iC].ToString()) + MyDORVOTRO_Tools.GetDoubleValue(ListDataTable.Rows[ListDataTable_RowIndex][Statistics.Columns[iC].ColumnName].ToString()), 8);
                }
            }
        }

        /*Обобщава данните за статистиката*/
        private void SumBalanceStatistics(DataRow DR_To) {
            // Same sum for a given row; StartAndSumUp calls it for each root row.
            if (DR_To["Nonbalance"].ToString() == "False") {
                for (int iC = 0; iC < Statistics.Columns.Count; iC++) {
                    Statistics.Rows[0][iC] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(Statistics.Rows[0][iC].ToString()) + MyDORVOTRO_Tools.GetDoubleValue(DR_To[Statistics.Columns[iC].ColumnName].ToString()), 8);
                }
            }
        }

        //Събиране до родител
        private void SumToParent(DataRow DR_To, double TMPDebitBalance, double TMPCreditBalance, double TMPDebitEquivalent, double TMPCreditEquivalent, double TMPDebitEquivalent2, double TMPCreditEquivalent2, bool HasResult) {
            // Adds a child's netted values into its parent, rounding each sum to 8 places. The
            // parent's HasResult takes the child's flag, which is true on every call from
            // StartAndSumUp.
            DR_To["Debit balance"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR_To["Debit balance"].ToString()) + TMPDebitBalance, 8);
            DR_To["Credit balance"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR_To["Credit balance"].ToString()) + TMPCreditBalance, 8);

            DR_To["Debit equivalent"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR_To["Debit equivalent"].ToString()) + TMPDebitEquivalent, 8);
            DR_To["Credit equivalent"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR_To["Credit equivalent"].ToString()) + TMPCreditEquivalent, 8);

            DR_To["Debit equivalent2"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR_To["Debit equivalent2"].ToString()) + TMPDebitEquivalent2, 8);
            DR_To["Credit equivalent2"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR_To["Credit equivalent2"].ToString()) + TMPCreditEquivalent2, 8);

            DR_To["HasResult"] = HasResult;
        }

        //Премахвне на нулевите резултати
        private void RemoveZeroResults(ref DataTable ListDataTable, GalmeBex.DPCCstruct pDPCCstruct) {
            // Rows without a result are deleted going backwards, so a row removed at once does not
            // shift those still to be checked.
            if (!pDPCCstruct.ShowZeroResults) {
                for (int iL = ListDataTable.Rows.Count - 1; iL >= 0; iL--) {
                    if (!MyDORVOTRO_Tools.GetBooleanValue(ListDataTable.Rows[iL]["HasResult"].ToString())) {
                        ListDataTable.Rows[iL].Delete();
                    }
                }
            }
        }

        //Установка дали има резултати в записа
        private bool DetectHasRezult(DataRow Dr, GalmeBex.DPCCstruct pDPCCstruct) {
            // Decides whether a row has anything to show: non-zero stock when stock values are
            // shown, then the columns of the currency mode, equivalent for "0", equivalent2 for
            // "-1", and otherwise amounts and equivalent.
            if (pDPCCstruct.ShowStockValues && MyDORVOTRO_Tools.GetDoubleValue(Dr["Stock balance"].ToString()) != 0) {
                return true;
            }

            if (pDPCCstruct.CurrenciesIDs == "0") {
                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Debit equivalent"].ToString()) != 0) {
                    return true;
                }
                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Credit equivalent"].ToString()) != 0) {
                    return true;
                }
            } else if (pDPCCstruct.CurrenciesIDs == "-1") {
                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Debit equivalent2"].ToString()) != 0) {
                    return true;
                }

                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Credit equivalent2"].ToString()) != 0) {
                    return true;
                }
            } else {
                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Debit balance"].ToString()) != 0) {
                    return true;
                }

                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Credit balance"].ToString()) != 0) {
                    return true;
                }

                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Debit equivalent"].ToString()) != 0) {
                    return true;
                }

                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Credit equivalent"].ToString()) != 0) {
                    return true;
                }

                // In the default mode Equivalent2 counts only under the dual register currency
                // license.
                if (ActiveDatabase.LicenseType == GalmeBex.LicenseCurrencyTypeENUM.LicenseTypeENUM_DualRegisterCurrency) {
                    if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Debit equivalent2"].ToString()) != 0) {
                        return true;
                    }

                    if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Credit equivalent2"].ToString()) != 0) {
                        return true;
                    }
                }
            }
            // Every value checked for the mode is zero.
            return false;
        }
    }
}
