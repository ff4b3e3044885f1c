/*
 * Builds a per-debtor/creditor balance list: one row per record of the debtor/creditor view, with
 * a debit and a credit column for each requested parent account plus a net debit or credit
 * balance. ListFillData stores the database, splits the comma-separated parent accounts and sizes
 * two parallel arrays; slot 0 holds the view query and slots 1..n each hold an entries query for
 * one parent account. ListRefresh must follow ListFillData because it reads that shared state. It
 * builds the view SQL with placeholder result columns and one grouped SUM query per parent, then
 * reads every slot in one call. It then merges each sum into the matching view row and reduces
 * each row to a single net balance, deleting rows without a result unless zero results are
 * requested.
 */
using System;
using System.Linq;

using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Reflection;
using System.IO;
using GalmeBex;
using OA_BusinessObject;

namespace OA_BusinessObject
{
    /// <summary>
    /// ComVisible(true) lets COM clients create this class and call its public members.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class DebitorCreditorBalances
    {
        #region Class BaseFields&Methods

        /// <summary>
        /// Shared helper for SQL building, reading, value parsing and error details; after a failed
        /// call its ErrorNumber, ErrorDescription and ErrorCommand are read for the error report.
        /// </summary>
        private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();

        /// <summary>
        /// Assigned in ListFillData; ListRefresh and every helper below dereference it, so
        /// ListFillData must run first.
        /// </summary>
        DataBase ActiveDatabase;

        bool IsExternalDBTransaction = false;

        private DataTable Entries = new DataTable();
        public DataTable EntriesForBalance = new DataTable();
        public DataTable EntriesByParent = new DataTable();

        public DataTable Statistics = new DataTable();

        /// <summary>
        /// Slot 0 reads from this view, and its permission filter is requested under this name;
        /// TableName is the table whose fields are aliased into the result columns.
        /// </summary>
        public string ViewName = "ViewOA_DebitorCreditors";
        public string TableName = "OA_DebitorCreditor";
        public string IDFieldName = "OA_DebitorCreditorID";

        /// <summary>
        /// The parent-account list exactly as passed in, kept only so the duplicate-account error
        /// can quote it.
        /// </summary>
        private string lParentAccounts = "";

        /// <summary>
        /// Index 0 describes the debtor/creditor view query; index i (1..n) describes the entries
        /// sum for ParentAccounts[i-1], so the array length is ParentAccounts.Length + 1.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        /// <summary>
        /// Filled by ReadDataFromDatabase in the same order as MySaveDataToDatabaseForList, so
        /// WorkingDataTableForList[k] holds the sums for ParentAccounts[k-1].
        /// </summary>
        private DataTable[] WorkingDataTableForList;

        /// <summary>
        /// Returns whatever ListFillData left in the table and discards its bool result; after a
        /// failed read the table can still hold the columns with no rows.
        /// </summary>
        public DataTable GetDataTable(DataBase pActiveDataBase, DPCC pDPCC, string pParentAccounts = "", int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            DataTable DebitorCreditorBalancesDataTable = new DataTable();

            ListFillData(pActiveDataBase, ref DebitorCreditorBalancesDataTable, pDPCC.Structure, pParentAccounts, SELECT_TOP_RecordsCount, Filter_String, SORT_String);

            return DebitorCreditorBalancesDataTable;
        }

        public bool ListFillData(DataBase pActiveDatabase, ref DataTable ListDataTable, GalmeBex.DPCCstruct pDPCCstruct, string pParentAccounts = "", 
                                 int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "", bool IgnoreCheckStartDate = false)
        {
            lParentAccounts = pParentAccounts;
            // Split neither trims nor drops blanks: "A, B" gives "A" and " B", and the second is
            // looked up with its leading space. An empty string gives one empty element, so the
            // array always has at least one entry.
            ParentAccounts = pParentAccounts.Split(',');
            ActiveDatabase = pActiveDatabase;

            MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[ParentAccounts.Length + 1];
            WorkingDataTableForList = new DataTable[ParentAccounts.Length + 1];

            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

            // Only the table and key are set here; each entries slot receives its SQL in
            // ListRefresh, once parent ids and the DPCC settings are known.
            for (int i = 1; i <= ParentAccounts.Length; i++)
            {
                MySaveDataToDatabaseForList[i].TableName = "OA_Entries";
                MySaveDataToDatabaseForList[i].ID_FieldName = "OA_EntriesID";
            }

            return ListRefresh(ref ListDataTable, Filter_String, SORT_String, pDPCCstruct, IgnoreCheckStartDate);
        }

        public  string[] ParentAccounts;
        /// <summary>
        /// Can be called again after ListFillData with a new filter, sort or DPCC; all SQL is
        /// rebuilt on each call, so the result columns and sums reflect the current arguments.
        /// </summary>
        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String, GalmeBex.DPCCstruct pDPCCstruct, bool IgnoreCheckStartDate = false)
        {
            // Must run before the read because it writes slot 0's SELECT, which defines the
            // Debit/Credit/HasResult columns that the later steps assign.
            InsertResultFieldsIntoDebCredView();

            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;
            // The caller's filter goes through GetViewPermission, and that result, not the raw
            // filter, becomes slot 0's WHERE.
            MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String);

            for (int i = 1; i <= ParentAccounts.Length; i++)
            {
                string AllCombineParenIDs = "";
                // The parent is found by its [Account] text, with single quotes doubled for the
                // SQL literal, for example "O'Hara" becomes N'O''Hara'.
                string ParentAccountID = MyDORVOTRO_Tools.GetValue("OA_AccountsID", "OA_Accounts", "[Account]=N'" + ParentAccounts[i - 1].Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                // Fills AllCombineParenIDs with the id list that becomes the entries query's IN
                // (...); if it stays empty, the query falls back to [ParentID]=-1.
                MyDORVOTRO_Tools.GetProgenyParents(ref AllCombineParenIDs, "OA_Accounts", "OA_AccountsID", ParentAccountID, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.ConnectionTimeout);
                MySaveDataToDatabaseForList[i].SQL_SELECT_String = ConstrucesEntriesSELECTForBalances(pDPCCstruct, true, AllCombineParenIDs);
            }

            // When the report date fails CheckStartDate, error 51124 records both dates. The view
            // filter then becomes 1=2, so the read still returns the columns but no rows.
            if (!IgnoreCheckStartDate)
            {
                Tools Ts = new Tools();
                if (!Ts.CheckStartDate(ActiveDatabase, pDPCCstruct.Date))
                {
                    ActiveDatabase.ErrorAdd(51124, "", "<T>Date</T> <d>" + pDPCCstruct.Date + "</d>\n" + "<T>Start date</T> <d>" + Ts.GetStartDate(ActiveDatabase) + "</d>", MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting");

                    MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                }
            }
        
            // The -1 argument is passed to read every slot in one call; both adapters are passed
            // by ref so the helper can keep them between calls.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting");

                // The retry uses an always-false filter and no sort so that slot 0 still delivers
                // an empty table with the expected columns; the retry's own result is ignored.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                // Any exception from taking slot 0 is swallowed, leaving ListDataTable as it was,
                // and false is returned either way.
                try
                {
                    ListDataTable = WorkingDataTableForList[0];
                }
                catch { }

                return false;
            }

            ListDataTable = WorkingDataTableForList[0];
            // EntriesForBalance only exposes the sums for the first parent account; the others
            // stay in WorkingDataTableForList.
            EntriesForBalance = WorkingDataTableForList[1];

            // Order matters: the per-parent debit and credit columns and HasResult must be filled
            // before the net balance is computed from them and empty rows are removed.
            FillBalancesByID(ref ListDataTable, pDPCCstruct);
            LastBalanceAndRemoveZeroResults(ref ListDataTable, pDPCCstruct);

            // Commits the deletions made for zero-result rows, so those rows drop out of the table
            // and no row is left pending.
            ListDataTable.AcceptChanges();

            return true;
        }

        /// <summary>
        /// Adds result columns by aliasing the base table's FieldDouble and FieldBoolean, so each
        /// column starts with those fields' values and has their types. A repeated parent account
        /// raises error 51177; for "A,B,A" the first A becomes "____0", giving columns for "____0",
        /// "B" and "A".
        /// </summary>
        private void InsertResultFieldsIntoDebCredView()
        {
            string SELECT_MAIN_String = "";
            string ParentAccount = "";

            for (int i = 0; i < ParentAccounts.Length; i++)
            {
                ParentAccount = ParentAccounts[i];

                for (int j = i + 1; j < ParentAccounts.Length; j++)
                {
                    if (ParentAccounts[j] == ParentAccount)
                    {
                        ActiveDatabase.ErrorAdd(51177, "", "<T>Parent account</T> [" + ParentAccount + "]" + "\n" +
                                                           "<T>Parent accounts for Debitor Creditor balance</T> [" + lParentAccounts + "]", MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting");
                        ParentAccount = "____" + i;
                    }
                }

                // A "]" in an account name is doubled so the bracketed alias stays valid, for
                // example "X]Y" becomes [Debit X]]Y].
                SELECT_MAIN_String += ",[" + TableName + "].[FieldDouble] AS [Debit " + ParentAccount.Replace("]", "]]") + "]";
                SELECT_MAIN_String += ",[" + TableName + "].[FieldDouble] AS [Credit " + ParentAccount.Replace("]", "]]") + "]";
            }

            SELECT_MAIN_String += ",[" + TableName + "].[FieldDouble] AS [Debit balance]";
            SELECT_MAIN_String += ",[" + TableName + "].[FieldDouble] AS [Credit balance]";
            SELECT_MAIN_String += ",[" + TableName + "].[FieldBoolean] AS [HasResult]";

            // The generated view SQL is wrapped as a derived table aliased with the view name, so
            // the WHERE and ORDER BY applied later can refer to the view's column names.
            MySaveDataToDatabaseForList[0].SQL_SELECT_String = "SELECT * FROM(" + MyDORVOTRO_Tools.ConstructSQLForView(this.ViewName, this.TableName, this.IDFieldName, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, SELECT_MAIN_String) + ") AS [" + ViewName + "] ";

            for (int i = 1; i <= ParentAccounts.Length; i++)
            {
                MySaveDataToDatabaseForList[i].TableName = "OA_Entries";
                MySaveDataToDatabaseForList[i].ID_FieldName = "OA_EntriesID";
            }
        }

        /// <summary>
        /// Sums per debtor/creditor the column chosen by CurrenciesIDs: "-1" sums Equivalent2, "0"
        /// sums Equivalent, and any other value sums Amount, which is then narrowed to the listed
        /// currencies in ConstructEntriesWHERE.
        /// </summary>
        private string ConstrucesEntriesSELECTForBalances(GalmeBex.DPCCstruct pDPCCstruct, bool ConstructByParent = false, string AllCombineParenIDs = "", bool IsLastBalance = true)
        {
            bool GlueAND = false;
            string SELECT_String = "SELECT ";

            if (pDPCCstruct.CurrenciesIDs == "-1")
            {
                SELECT_String += "SUM([E].[Equivalent2]) AS [Amount]";
            }
            else if (pDPCCstruct.CurrenciesIDs == "0")
            {
                SELECT_String += "SUM([E].[Equivalent]) AS [Amount]";
            }
            else
            {
                SELECT_String += "SUM([E].[Amount]) AS [Amount]";
            }
            
            SELECT_String += ",[A].[OA_DebitorCreditorID] AS [OA_DebitorCreditorID] FROM [OA_Accounts] AS [A] RIGHT JOIN ([OA_Transactions] AS [T] RIGHT JOIN [OA_Entries] AS [E] ON [T].[OA_TransactionsID] = [E].[OA_TransactionsID]) ON [A].[OA_AccountsID] = [E].[OA_AccountsID]";

            // AllCombineParenIDs is inserted into the SQL as the helper returned it.
            SELECT_String += " WHERE " + (AllCombineParenIDs == "" ? "[A].[ParentID]=-1 " : "[A].[ParentID] IN (" + AllCombineParenIDs + ") ");
           
            SELECT_String += ConstructEntriesWHERE(pDPCCstruct, GlueAND, IsLastBalance);

            // Sorting by the same key used for the view rows lets FillBalancesByID walk both lists
            // forward.
            SELECT_String += " GROUP BY [A].[OA_DebitorCreditorID]";

            SELECT_String += " ORDER BY [A].[OA_DebitorCreditorID]";

            return SELECT_String;
        }

        /// <summary>
        /// Each clause starts with AND because it is appended after the parent-account condition;
        /// only transactions with Delay=0 are counted.
        /// </summary>
        private string ConstructEntriesWHERE(GalmeBex.DPCCstruct pDPCCstruct, bool GlueAND, bool IsLastBalance)
        {
            string ConstructString = "";

            ConstructString += " AND [T].[Delay]=0 ";

            // Uses a strict less-than against midnight after the report date, so every transaction
            // on the report day counts, whatever its time.
            ConstructString += " AND [T].[TransactionDate]<" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.Date.Date.AddDays(1), ActiveDatabase.isDBCompactEdition);

            // The currency IN filter applies only to explicit ids; "0" and "-1" sum equivalent
            // columns and take entries in every currency.
            if (MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CurrenciesIDs) != "" && pDPCCstruct.CurrenciesIDs != "0" && pDPCCstruct.CurrenciesIDs != "-1")
            {
                ConstructString += " AND [E].[OA_CurrenciesID] IN (" + IDList(pDPCCstruct.CurrenciesIDs) + ")";
            }

            if (MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostCentreIDs) != "")
            {
                ConstructString += " AND [E].[OA_CostCentreID] IN (" + IDList(pDPCCstruct.CostCentreIDs) + ")";
            }

            if (MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostUnitIDs) != "")
            {
                ConstructString += " AND [E].[OA_CostUnitID] IN (" + IDList(pDPCCstruct.CostUnitIDs) + ")";
            }

            return ConstructString;
        }

        /// <summary>
        /// Trims each item, drops blanks and re-emits each as an invariant integer: " 3, 12,,7"
        /// becomes "3,12,7". Any non-integer item makes long.Parse throw FormatException, and an
        /// out-of-range item throws OverflowException.
        /// </summary>
        private static string IDList(string pIDs)
        {
            return string.Join(",", pIDs.Split(',').Select(s => s.Trim()).Where(s => s != "")
                .Select(s => long.Parse(s, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// For each parent k, its sums are matched to the sorted view rows; the search starts from
        /// the last match (Last_i), which relies on both sides being sorted by id. A positive sum
        /// goes to Debit, a negative one to Credit as its absolute value (-150.5 becomes 150.5),
        /// and zero leaves the columns and HasResult untouched.
        /// </summary>
        private void FillBalancesByID(ref DataTable ListDataTable, GalmeBex.DPCCstruct pDPCCstruct)
        {
            DataRow[] ListDataTableRow = ListDataTable.Select("", "[OA_DebitorCreditorID]");

            for (int k = 1; k <= ParentAccounts.Length; k++)
            {
                DataRow[] EntriesBalancesRow = WorkingDataTableForList[k].Select("", "[OA_DebitorCreditorID]");

                int Last_i = 0;
                for (int j = 0; j < EntriesBalancesRow.Length; j++)
                {
                    int i = MyDORVOTRO_Tools.FindInDataTable(ListDataTableRow, "OA_DebitorCreditorID", EntriesBalancesRow[j]["OA_DebitorCreditorID"].ToString(), Last_i, false);

                    if (i > -1)
                    {
                        Last_i = i;
                        double DebitCreditBalance = MyDORVOTRO_Tools.GetDoubleValue(EntriesBalancesRow[j]["Amount"].ToString(), 8);

                        if (DebitCreditBalance > 0)
                        {
                            ListDataTableRow[i]["Debit " + ParentAccounts[k - 1]] = DebitCreditBalance;
                            ListDataTableRow[i]["HasResult"] = true;
                        }
                        else if (DebitCreditBalance < 0)
                        {
                            ListDataTableRow[i]["Credit " + ParentAccounts[k - 1]] = DebitCreditBalance * (-1);
                            ListDataTableRow[i]["HasResult"] = true;
                        }
                    }
                }              
            }
        }

        /// <summary>
        /// Walks backwards so indexes stay valid when Delete removes added rows at once. Example:
        /// parent A debit 300 and parent B credit 120 give Debit balance 180; equal sums write
        /// Credit balance 0.
        /// </summary>
        private void LastBalanceAndRemoveZeroResults(ref DataTable ListDataTable, GalmeBex.DPCCstruct pDPCCstruct)
        {
            for (int k = ListDataTable.Rows.Count - 1; k >= 0; k--)
            {
                // A row without a result is deleted only when ShowZeroResults is false; otherwise
                // it stays with its balances unset here.
                if (!MyDORVOTRO_Tools.GetBooleanValue(ListDataTable.Rows[k]["HasResult"].ToString()))
                {
                    if (!pDPCCstruct.ShowZeroResults)
                    {
                        ListDataTable.Rows[k].Delete();
                    }
                }
                else

                {
                    double SumDebit = 0;
                    double SumCredit = 0;

                    for (int i = 1; i <= ParentAccounts.Length; i++)
                    {
                        SumDebit += MyDORVOTRO_Tools.GetDoubleValue(ListDataTable.Rows[k]["Debit " + ParentAccounts[i - 1]].ToString(), 8);
                        SumCredit += MyDORVOTRO_Tools.GetDoubleValue(ListDataTable.Rows[k]["Credit " + ParentAccounts[i - 1]].ToString(), 8);
                    }

                    if (SumDebit > SumCredit)
                    {
                        ListDataTable.Rows[k]["Debit balance"] = Math.Round(SumDebit - SumCredit, 8); ;
                    }
                    else
                    {
                        ListDataTable.Rows[k]["Credit balance"] = Math.Round(SumCredit - SumDebit, 8);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true as soon as any checked amount column is nonzero. With CurrenciesIDs "0",
        /// the equivalent columns are checked and then the else branch below runs as well, because
        /// "0" is not "-1".
        /// </summary>
        private bool DetectHasRezult(DataRow Dr, GalmeBex.DPCCstruct pDPCCstruct)
        {
            if (pDPCCstruct.ShowStockValues)
            {
                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Stock balance"].ToString(), 8) != 0)
                    return true;
            }

            if (pDPCCstruct.CurrenciesIDs == "0")
            {
                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Debit equivalent"].ToString(), 8) != 0)
                    return true;

                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Credit equivalent"].ToString(), 8) != 0)
                    return true;
            }

            if (pDPCCstruct.CurrenciesIDs == "-1")
            {
                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Debit equivalent2"].ToString(), 8) != 0)
                    return true;

                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Credit equivalent2"].ToString(), 8) != 0)
                    return true;
            }
            else
            {
                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Debit balance"].ToString(), 8) != 0)
                    return true;

                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Credit balance"].ToString(), 8) != 0)
                    return true;

                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Debit equivalent"].ToString(), 8) != 0)
                    return true;

                if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Credit equivalent"].ToString(), 8) != 0)
                    return true;


                // Only the dual register currency license adds the Equivalent2 columns to the
                // check.
                if (ActiveDatabase.LicenseType == LicenseCurrencyTypeENUM.LicenseTypeENUM_DualRegisterCurrency)
                {
                    if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Debit equivalent2"].ToString(), 8) != 0)
                        return true;

                    if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Credit equivalent2"].ToString(), 8) != 0)
                        return true;
                }
            }
            return false;
        }

        #endregion

        
        /// <summary>
        /// One adapter per engine, SQL Server and SQL Server Compact; both are handed by ref to
        /// every ReadDataFromDatabase call.
        /// </summary>
        private SqlDataAdapter DBSqlDataAdapter = null;
        private SqlCeDataAdapter DBCeSqlCeDataAdapter = null;
        string AllCombineParenIDs;
    }
}
