/*
 * Builds a memorial table for one memorial number by reading the matching rows of ViewOA_Memorial
 * and the full OA_Accounts list. Each side of every entry is lifted to a requested account level,
 * and amounts are summed per debit/credit account pair. GetDataTable calls ListFillData, which
 * sets up the two query descriptors, and then ListRefresh, which runs the read and fills the
 * table. ListRefresh stores the account list in AccountsInfo, and SelectAccountByLevel walks it
 * through ParentID links. ConstrucesEntriesWHERE and SafeIDList build the entry filter from the
 * period, currency, cost centre and cost unit settings.
 */
using GalmeBex;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Linq;
using System.Runtime.InteropServices;

namespace OA_BusinessObject
{
    /// <summary>
    /// Marked ComVisible so COM clients can create the class and use its public members.
    /// </summary>
    [ComVisible(true)]
    public class Memorial
    {
        // View name
        public string ViewName = "ViewOA_Memorial";

        // Table name
        public string TableName = "OA_Entries";
        /// <summary>
        /// Key column given to the read of the view and used by ListSynchronizeOneRecord to find a
        /// row.
        /// </summary>
        public string IDFieldName = "OA_EntriesID";

        public int AccountType;
        /// <summary>
        /// Helper that runs the reads, parses cell values and formats dates; after a failed read
        /// ListRefresh takes the error number, description and command from it.
        /// </summary>
        DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();

        /// <summary>
        /// Replaced by the database passed to ListFillData; every query, permission check and error
        /// report then goes through that instance.
        /// </summary>
        DataBase ActiveDatabase = new DataBase();

        Balances MyBalances = new Balances();

        #region Variables for List dataset
        /// <summary>
        /// Two query descriptors filled by ListFillData: index 0 reads the entries view, index 1
        /// runs the raw accounts SELECT.
        /// </summary>
        DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;

        /// <summary>
        /// Receives the results of those descriptors in the same order, so [0] holds entry rows and
        /// [1] the account list.
        /// </summary>
        DataTable[] WorkingDataTableForList;
        /// <summary>
        /// Account list (ID, code, name, level, parent) that SelectAccountByLevel searches;
        /// ListRefresh or LoadAccountsInfo sets it.
        /// </summary>
        DataTable AccountsInfo;
        bool AccountsInfoLoaded;

        /// <summary>
        /// Both adapters are passed by ref to ReadDataFromDatabase on each read, so one instance of
        /// each is kept across refreshes.
        /// </summary>
        SqlDataAdapter DBSqlDataAdapter;
        SqlCeDataAdapter DBCeSqlCeDataAdapter;

        bool IsExternalDBTransaction;

        #endregion

        /// <summary>
        /// The boolean result of ListFillData is dropped, but ListRefresh creates the columns
        /// before any early return, so even a failed or empty read gives a table with the full
        /// column layout.
        /// </summary>
        public DataTable GetDataTable(DataBase pActiveDataBase, DPCC pDPCC, int Memorial, int Level)
        {
            DataTable MyListDataTable = new DataTable();
            ListFillData(pActiveDataBase, ref MyListDataTable, pDPCC.Structure, Memorial, Level);
            return MyListDataTable;
        }


        /// <summary>
        /// Must run before ListRefresh, because it allocates the descriptor and result arrays that
        /// ListRefresh writes to and reads from.
        /// </summary>
        public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, DPCCstruct pDPCCstruct, int Memorial, int Level)
        {
            ActiveDatabase = pActiveDataBase;

            MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[2];

            WorkingDataTableForList = new DataTable[2];
            // The entries are read from the view; TableName is used only in the readability check.
            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;

            MySaveDataToDatabaseForList[0].ORDERBY_String = "";
            MySaveDataToDatabaseForList[0].WHERE_String = "";
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
            // The accounts read is given as a complete SQL string, so no table name, WHERE or
            // ORDER BY is set for index 1.
            MySaveDataToDatabaseForList[1].SQL_SELECT_String = "SELECT OA_AccountsID,Account,Name,Level,ParentID FROM OA_Accounts";

            return ListRefresh(ref ListDataTable, Memorial, Level, pDPCCstruct);
        }

        /// <summary>
        /// Copied into descriptor 0 on every ListFillData call; nothing in this class changes it
        /// from 0.
        /// </summary>
        int SELECT_TOP_RecordsCount = 0;

        /// <summary>
        /// Rebuilds ListDataTable from scratch and returns true only when entries were read and
        /// every account could be resolved to Level. It returns false for Memorial below 1, a
        /// failed read, no matching entries, or an account missing from the account list. In the
        /// last case the table keeps the rows added before the failure.
        /// </summary>
        public bool ListRefresh(ref DataTable ListDataTable, int Memorial, int Level, DPCCstruct pDPCCstruct)
        {
            DataTable dt = new DataTable();
            string WHERE_String;

            int DebitAccountID = 0;
            int CreditAccountID = 0;

            string Account = "";
            string CorrAccount = "";

            string AccountName = "";
            string CorrAccountName = "";

            int DebitAccountLevel = 0;
            int CreditAccountLevel = 0;

            string DebitAccountAndName = "";
            string CreditAccountAndName = "";

            string DebitAmount = "";
            string CreditAmount = "";

            double Amount;

            //Create template table
            ListDataTable = new DataTable();
            ListDataTable.Columns.Add("DebitAccountID", typeof(Int32));
            ListDataTable.Columns.Add("CreditAccountID", typeof(Int32));
            ListDataTable.Columns.Add("Debit", typeof(string));
            ListDataTable.Columns.Add("Credit", typeof(string));
            ListDataTable.Columns.Add("Amount", typeof(double));
            ListDataTable.Columns.Add("Memorial Level", typeof(Int32));
            ListDataTable.Columns.Add("Memorial", typeof(Int32));

            if (Memorial < 1)
                return false;

            // Memorial filter. When a period is shown, ConstrucesEntriesWHERE strips the WHERE
            // keyword and ANDs this filter after the period conditions; otherwise it is used as
            // is.
            WHERE_String = "WHERE [ViewOA_Memorial].[Memorial]=" + Memorial.ToString();
            MySaveDataToDatabaseForList[0].ORDERBY_String = "";

            // Without read rights the read still runs, but with an always-false condition, so it
            // returns no rows and the method ends with false.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }
            else
            {

                Tools tool = new Tools();

                // A period start rejected by CheckStartDate is reported with both dates and also
                // turned into an empty read.
                if (!tool.CheckStartDate(ActiveDatabase, pDPCCstruct.DiapazonStartDate))
                {
                    ActiveDatabase.ErrorAdd(51123, "", "<T>Period start date</T> <d>" + pDPCCstruct.DiapazonStartDate + "</d>" + "\n" + "<T>Start date</T> <d>" +
                        tool.GetStartDate(ActiveDatabase) +
                       "</d>", MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name,
                       "ListRefresh", "DORVOTRO_Accounting");

                    MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                }
                else
                {
                    MySaveDataToDatabaseForList[0].WHERE_String = ConstrucesEntriesWHERE(pDPCCstruct, WHERE_String);
                    // View permission rules are applied to the finished filter, after the period
                    // and memorial conditions are in place.
                    MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, MySaveDataToDatabaseForList[0].WHERE_String,-1);
                }
            }

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList,ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans,ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans,ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting");
                return false;
            }

            // No entries means no memorial; the table stays empty with its columns.
            if (WorkingDataTableForList[0].Rows.Count == 0)
            {
                return false;
            }

            // The second result set is the account list used to lift accounts to Level.
            AccountsInfo = WorkingDataTableForList[1];
            AccountsInfoLoaded = true;

            if (AccountsInfoLoaded == false)
                return false;

            //Select amount for convert for all row
            if (MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CurrenciesIDs) == "0")
            {
                // CurrenciesIDs of "0" and "-1" select the two equivalent column pairs, and any
                // other value reads the original amount columns. This matches
                // ConstrucesEntriesWHERE, which adds the currency IN filter only for such other
                // values.
                CreditAmount = "Credit equivalent";
                DebitAmount = "Debit equivalent";
            }
            else
            {
                if (MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CurrenciesIDs) == "-1")
                {
                    CreditAmount = "Credit equivalent2";
                    DebitAmount = "Debit equivalent2";
                }
                else
                {
                    CreditAmount = "Credit amount";
                    DebitAmount = "Debit amount";
                }
            }

            //Create structure for Memorial
            for (int i = 0; i < WorkingDataTableForList[0].Rows.Count; i++)
            {
                // Rows with zero on both sides are skipped. A row with a non-zero debit is handled
                // as a debit even if its credit is also non-zero, and its credit amount is then
                // ignored.
                if (!((MyDORVOTRO_Tools.GetDoubleValue(WorkingDataTableForList[0].Rows[i][DebitAmount].ToString(), 8) == 0) &&
                    (MyDORVOTRO_Tools.GetDoubleValue(WorkingDataTableForList[0].Rows[i][CreditAmount].ToString(), 8) == 0)))
                {
                    // Debit row: the row's own account is the debit side and the correspondent
                    // account is the credit side.
                    if (MyDORVOTRO_Tools.GetDoubleValue(WorkingDataTableForList[0].Rows[i][DebitAmount].ToString(), 8) != 0) //Debit
                    {
                        DebitAccountID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTableForList[0].Rows[i]["OA_AccountsID"].ToString());
                        Amount = MyDORVOTRO_Tools.GetDoubleValue(WorkingDataTableForList[0].Rows[i][DebitAmount].ToString(), 8);
                        Account = WorkingDataTableForList[0].Rows[i]["Account"].ToString();
                        AccountName = WorkingDataTableForList[0].Rows[i]["Account name"].ToString();
                        DebitAccountLevel = MyDORVOTRO_Tools.GetIntValue(WorkingDataTableForList[0].Rows[i]["Account level"].ToString());

                        // Both accounts are lifted to Level before grouping, so entries on
                        // different sub-accounts of one parent merge into a single pair.
                        if (!SelectAccountByLevel(Level, ref DebitAccountID, ref Account, ref AccountName, ref DebitAccountLevel, ref DebitAccountAndName))
                            return false;

                        CreditAccountID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTableForList[0].Rows[i]["CorrAccountID"].ToString());
                        CorrAccount = WorkingDataTableForList[0].Rows[i]["Correspondent account"].ToString();
                        CorrAccountName = WorkingDataTableForList[0].Rows[i]["Correspondent account name"].ToString();
                        CreditAccountLevel = MyDORVOTRO_Tools.GetIntValue(WorkingDataTableForList[0].Rows[i]["Correspondent account level"].ToString());

                        if (!SelectAccountByLevel(Level, ref CreditAccountID, ref CorrAccount, ref CorrAccountName, ref CreditAccountLevel, ref CreditAccountAndName))
                            return false;

                    }
                    else //Credit
                    {
                        // Credit row: the sides are swapped, so the row's own account is the
                        // credit side and the correspondent account is the debit side.
                        CreditAccountID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTableForList[0].Rows[i]["OA_AccountsID"].ToString());
                        Amount = MyDORVOTRO_Tools.GetDoubleValue(WorkingDataTableForList[0].Rows[i][CreditAmount].ToString(), 8);
                        CorrAccount = WorkingDataTableForList[0].Rows[i]["Account"].ToString();
                        CorrAccountName = WorkingDataTableForList[0].Rows[i]["Account name"].ToString();
                        CreditAccountLevel = MyDORVOTRO_Tools.GetIntValue(WorkingDataTableForList[0].Rows[i]["Account level"].ToString());

                        if (!SelectAccountByLevel(Level, ref CreditAccountID, ref CorrAccount, ref CorrAccountName, ref CreditAccountLevel, ref CreditAccountAndName))
                            return false;

                        DebitAccountID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTableForList[0].Rows[i]["CorrAccountID"].ToString());
                        Account = WorkingDataTableForList[0].Rows[i]["Correspondent account"].ToString();
                        AccountName = WorkingDataTableForList[0].Rows[i]["Correspondent account name"].ToString();
                        DebitAccountLevel = MyDORVOTRO_Tools.GetIntValue(WorkingDataTableForList[0].Rows[i]["Correspondent account level"].ToString());

                        if (!SelectAccountByLevel(Level, ref DebitAccountID, ref Account, ref AccountName, ref DebitAccountLevel, ref DebitAccountAndName))
                            return false;

                    }

                    bool AddValue = false;
                    if (ListDataTable.Rows.Count == 0)
                    {
                        AddValue = true;
                    }
                    else
                    {
                        // Rows are merged by the lifted pair of IDs. Example: two entries of 100
                        // and 50 whose accounts both resolve to debit 12 and credit 30 give one
                        // row with Amount 150.
                        DataRow[] D1 = ListDataTable.Select("[DebitAccountID]='" + Convert.ToString(DebitAccountID) + "' AND [CreditAccountID]='" + Convert.ToString(CreditAccountID) + "'");
                        if (D1.Length > 0)
                        {
                            // The running sum is parsed back from the cell, and each addition is
                            // rounded to 8 decimals.
                            D1[0]["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(D1[0]["Amount"].ToString(), 8) + Amount, 8);
                        }
                        else
                        {
                            AddValue = true;
                        }
                    }

                    if (AddValue == true)
                    {
                        DataRow dr = ListDataTable.NewRow();
                        dr["DebitAccountID"] = DebitAccountID;
                        dr["CreditAccountID"] = CreditAccountID;

                        dr["Debit"] = DebitAccountAndName;
                        dr["Credit"] = CreditAccountAndName;
                        dr["Amount"] = Amount;
                        // Level and memorial number are stored on every row so each row records
                        // the request it came from.
                        dr["Memorial Level"] = Level;
                        dr["Memorial"] = Memorial;

                        ListDataTable.Rows.Add(dr);
                    }

                }
            }

            return true;
        }

        /// <summary>
        /// Resolves an account to the first account on its parent chain whose level is at most
        /// TargetLevel, updating all ref values and building the "Account - Name" label; the name
        /// part is dropped when blank. An account already at or below TargetLevel keeps its own
        /// values without a lookup. Example with target 2: account 7 at level 4, whose parent 5 is
        /// level 3 and grandparent 2 is level 2, ends as account 2. Returns false when an ID on the
        /// chain is not in AccountsInfo.
        /// </summary>
        private bool SelectAccountByLevel(int TargetLevel, ref int AccountID, ref string Account, ref string AccountName, ref int AccountLevel, ref string AccountAndName)
        {
            if (AccountLevel <= TargetLevel)
            {
                AccountAndName = Account;
                if (AccountName.Trim() != "") AccountAndName = AccountAndName + " - " + AccountName;
                return true;
            }

            if (AccountsInfoLoaded == false)
                return false;

            while (true)
            {
                // The first lookup is the account itself, so its level is read again from the
                // account list rather than taken from the entry row.
                DataRow[] DRowAccountParentInfo = AccountsInfo.Select("[OA_AccountsID]='" + AccountID.ToString() + "'");
                if (DRowAccountParentInfo.Length == 0)
                {
                    return false;
                }

                AccountLevel = Convert.ToInt32(DRowAccountParentInfo[0]["Level"]);

                if (AccountLevel <= TargetLevel)
                {
                    AccountID = Convert.ToInt32(DRowAccountParentInfo[0]["OA_AccountsID"]);
                    Account = DRowAccountParentInfo[0]["Account"].ToString();
                    AccountName = DRowAccountParentInfo[0]["Name"].ToString();

                    AccountAndName = Account;
                    if (AccountName.Trim() != "") AccountAndName = AccountAndName + " - " + AccountName;
                    return true;
                }
                else
                {
                    // Still too deep: move to the parent and look again on the next pass.
                    AccountID = Convert.ToInt32(DRowAccountParentInfo[0]["ParentID"]);
                }
            }
        }

        /// <summary>
        /// Loads only the account list into AccountsInfo. The flag is cleared first, so a failed
        /// read leaves it false; errors are logged under the method name ListRefresh.
        /// </summary>
        private void LoadAccountsInfo(DPCCstruct pDPCCstruct, int Memorial, string Filter_String)
        {
            AccountsInfoLoaded = false;

            DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList2 = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            DataTable[] WorkingDataTableForList2 = new DataTable[1];

            string sql = "SELECT OA_AccountsID,Account,Name,Level,ParentID FROM OA_Accounts";

            MySaveDataToDatabaseForList2[0].ORDERBY_String = "";

            // When the view is not readable, the descriptor gets only an always-false WHERE and no
            // SELECT string.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                MySaveDataToDatabaseForList2[0].WHERE_String = "1=2";
            }
            else
            {
                MySaveDataToDatabaseForList2[0].SQL_SELECT_String = sql;
            }

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList2, WorkingDataTableForList2,ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans,ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans,ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting");
                return;
            }

            AccountsInfo = WorkingDataTableForList2[0];
            AccountsInfoLoaded = true;
        }

        /// <summary>
        /// Refreshes the single row with key ID_Values in ListDataTable from the given view through
        /// SynchronizeDataTableOneRecord. Connections and transactions come from the database
        /// argument, which hides the field of the same name. The key column passed is the class
        /// field IDFieldName.
        /// </summary>
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord
            (
                ListDataTable,
                ViewName,
                IDFieldName,
                ID_Values,
                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout
            );
        }
       
        /// <summary>
        /// Builds the entry filter. With ShowDiapazon set, the date condition is a half-open range
        /// that includes the start date and excludes the end date. ID lists go through SafeIDList
        /// before they are put into IN clauses. Without ShowDiapazon, the incoming filter is
        /// returned unchanged.
        /// </summary>
        private string ConstrucesEntriesWHERE(DPCCstruct pDPCCstruct, string CurretWHERE = "")
        {
            string Res = "";

            if (pDPCCstruct.ShowDiapazon)
            {
                Res = "WHERE [ViewOA_Memorial].[Transaction date]>=" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonStartDate, ActiveDatabase.isDBCompactEdition) + " AND [ViewOA_Memorial].[Transaction date]<" +
                    MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonEndDate, ActiveDatabase.isDBCompactEdition)
                    + (((MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CurrenciesIDs) != "") && (MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CurrenciesIDs) != "0") && (MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CurrenciesIDs) != "-1")) ? " AND [ViewOA_Memorial].[OA_CurrenciesID] IN (" + SafeIDList(Convert.ToString(pDPCCstruct.CurrenciesIDs)) + ")" : "")
                    + ((MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostCentreIDs) != "") ? "AND [ViewOA_Memorial].[OA_CostCentreID] IN (" + SafeIDList(Convert.ToString(pDPCCstruct.CostCentreIDs)) + ")" : "")
                    + ((MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostUnitIDs) != "") ? " AND [ViewOA_Memorial].[OA_CostUnitID] IN (" + SafeIDList(Convert.ToString(pDPCCstruct.CostUnitIDs)) + ")" : "");

                // The incoming filter is appended in parentheses after AND. Example: "WHERE
                // [ViewOA_Memorial].[Memorial]=5" loses its leading keyword and becomes " AND
                // ([ViewOA_Memorial].[Memorial]=5)".
                if (CurretWHERE.Trim() != "")
                {
                    bool SimpleCycle = false;
                    // The length check requires text after "WHERE ". A bare "WHERE" is not
                    // stripped and goes whole into the parentheses.
                    if (CurretWHERE.Trim().Length > 6)
                    {
                        if (CurretWHERE.Trim().Substring(0, 6).ToUpper() == "WHERE ") SimpleCycle = true;
                    }

                    if (SimpleCycle == true)
                    {
                        Res = Res + " AND (" + CurretWHERE.Trim().Substring(6) + ")";
                    }
                    else
                    {
                        Res = Res + " AND (" + CurretWHERE.Trim() + ")";
                    }
                }
            }
            else
                Res = CurretWHERE;

            return Res;
        }

        /// <summary>
        /// Keeps only digits, commas, minus signs and spaces, so "3, 7;x" becomes "3, 7"; null
        /// gives an empty string.
        /// </summary>
        private string SafeIDList(string IDs)
        {
            if (IDs == null) return "";
            return new string(IDs.Where(ch => (ch >= '0' && ch <= '9') || ch == ',' || ch == '-' || ch == ' ').ToArray());
        }
    }

}
