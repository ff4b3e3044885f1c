/*
 * Builds a detailed statement for one fixed-asset item by combining the statements of two accounts
 * tied to that item. GetDataTable calls ListFillData, which stores the database and prepares list
 * settings, then ListRefresh. ListRefresh reads the item's two parent account IDs, resolves each
 * to an account code, and fetches one statement per code through AccountStatementDetailed.
 * MergeTables then joins the two statements into one: it sums their opening rows, interleaves
 * their entries by date, recomputes running balances and appends a totals row. ListRefresh reads
 * the ActiveDatabase field set by ListFillData, so ListFillData must run first for queries to
 * reach the caller's database.
 */
using GalmeBex;
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Runtime.InteropServices;

namespace OA_BusinessObject
{
    /// <summary>
    /// Exposed to COM, so COM clients can create this class and call its public members directly.
    /// </summary>
    [ComVisible(true)]
    public class FixedAssetsStatementDetailed
    {
        /// <summary>
        /// ListFillData copies ViewName and IDFieldName into its list settings.
        /// </summary>
        public string ViewName = "ViewOA_Entries";
        public string TableName = "OA_Entries";
        public string IDFieldName = "OA_EntriesID";
        public int AccountType;
        GalmeBex.DORVOTRO_Tools MyDORVOTRO_Tools = new GalmeBex.DORVOTRO_Tools();
        /// <summary>
        /// Replaced by ListFillData with the caller's database. Until then, ListRefresh queries
        /// this default instance.
        /// </summary>
        DataBase ActiveDatabase = new DataBase();
        Balances MyBalances = new Balances();
        /// <summary>
        /// Rebuilt as a one-element array on each ListFillData call, holding the view name, the ID
        /// field, an empty ORDER BY, an empty WHERE and the row limit.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList = null;
        private System.Data.DataTable[] WorkingDataTableForList = null;
        private Boolean IsExternalDBTransaction = false;
        private int SELECT_TOP_RecordsCount;

        /// <summary>
        /// Returns the table even when a query fails. ListRefresh replaces the reference only on
        /// success, so a failure yields the empty table created here.
        /// </summary>
        public DataTable GetDataTable(DataBase pActiveDataBase, DPCC pDPCC, int ItemID)
        {
            DataTable ListDataTable = new DataTable();
            ListFillData(pActiveDataBase, ref ListDataTable, pDPCC.Structure, ItemID);
            return ListDataTable;
        }

        /// <summary>
        /// Stores the database first so that ListRefresh and its helpers run against it, then
        /// delegates all loading to ListRefresh.
        /// </summary>
        public Boolean ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, DPCCstruct pDPCCstruct, int ItemID)
        {
            ActiveDatabase = pActiveDataBase;
            MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableForList = new DataTable[1];
            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].ORDERBY_String = "";
            MySaveDataToDatabaseForList[0].WHERE_String = "";
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
            return ListRefresh(ref ListDataTable, pDPCCstruct, ItemID);
        }

        /// <summary>
        /// Returns false as soon as any of the three data loads fails, leaving ListDataTable
        /// untouched. On success ListDataTable is replaced by the merged table.
        /// </summary>
        public Boolean ListRefresh(ref DataTable ListDataTable, DPCCstruct pDPCCstruct, int ItemID)
        {
            DataTable tempDataTable = new DataTable();
            int iAccountID = 0;
            int iAccountID2 = 0;
            string sAccountsKod = "";
            string sAccountsKod2 = "";

            // When ItemID is 0 no lookup runs, so both account codes stay empty strings and are
            // passed to the statement loads as they are.
            if (ItemID != 0)
            {
                // Reads the item's two parent account IDs. The first row of the result is read
                // below without checking the row count.
                if (!MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT OA_AccountsID, TotalWearOA_AccountsID FROM OA_Items WHERE OA_ItemsID = " + ItemID, tempDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans))
                {
                    return false;
                }

                Account MyAccount = new Account();
                // Each parent ID is passed to GetAccountByParent with the Item category and this
                // ItemID to get the account used for the statement.
                iAccountID = MyAccount.GetAccountByParent(MyDORVOTRO_Tools.GetIntValue(tempDataTable.Rows[0]["OA_AccountsID"].ToString()), AccountCategoryENUM.Item, ItemID, ActiveDatabase, false, false);
                iAccountID2 = MyAccount.GetAccountByParent(MyDORVOTRO_Tools.GetIntValue(tempDataTable.Rows[0]["TotalWearOA_AccountsID"].ToString()), AccountCategoryENUM.Item, ItemID, ActiveDatabase, false, false);

                // AccountStatementDetailed takes an account code rather than an ID, so each
                // resolved ID is turned into its Account text.
                sAccountsKod = MyDORVOTRO_Tools.GetValue("SELECT Account FROM OA_Accounts WHERE OA_AccountsID = " + iAccountID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                sAccountsKod2 = MyDORVOTRO_Tools.GetValue("SELECT Account FROM OA_Accounts WHERE OA_AccountsID = " + iAccountID2, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }

            DataTable ListDataTable1 = new DataTable();
            DataTable ListDataTable2 = new DataTable();
            AccountStatementDetailed MyAccountStatementDetailed = new AccountStatementDetailed();
            // Loads one statement per account code into separate tables so that MergeTables can
            // combine them.
            if (!MyAccountStatementDetailed.ListFillData(ActiveDatabase, ref ListDataTable1, pDPCCstruct, sAccountsKod, 0, false))
            {
                return false;
            }
            if (!MyAccountStatementDetailed.ListFillData(ActiveDatabase, ref ListDataTable2, pDPCCstruct, sAccountsKod2, 0, false))
            {
                return false;
            }
            // Only the merged result reaches the caller. The two source tables are discarded.
            ListDataTable = MergeTables(ListDataTable1, ListDataTable2);
            return true;
        }

        /// <summary>
        /// Both inputs are expected to share table1's columns, with row 0 holding opening balances
        /// and the last row holding closing totals. Neither of those two rows is copied as an
        /// entry.
        /// </summary>
        private DataTable MergeTables(DataTable table1, DataTable table2)
        {
            DataTable tableOut = table1.Clone();
            // With both inputs empty, the result is an empty table with table1's schema.
            if ((table1.Rows.Count == 0) && (table2.Rows.Count ==0))
            {
                return tableOut;
            }
            // When only one input has rows, that table is returned as it is, without recomputed
            // balances or a new totals row.
            if ((table1.Rows.Count != 0) && (table2.Rows.Count == 0))
            {
                return table1;
            }
            if ((table1.Rows.Count == 0) && (table2.Rows.Count != 0))
            {
                return table2;
            }
            // The loop bound is the larger row count minus one. With 5 and 3 rows, count is 4, so
            // rows 0 to 3 are visited.
            int count = (table1.Rows.Count < table2.Rows.Count) ? table2.Rows.Count - 1 : table1.Rows.Count - 1;
            for (int row = 0; row < count; row++)
            {
                // Row 0 becomes one combined opening row. It takes table1's values and replaces
                // each balance column with the sum of both inputs, rounded to 8 places.
                if (row == 0)
                {
                    DataRow dr = tableOut.NewRow();
                    dr.ItemArray = table1.Rows[row].ItemArray;
                    dr["Debit balance"] = Math.Round((MyDORVOTRO_Tools.GetDoubleValue(table1.Rows[row]["Debit balance"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(table2.Rows[row]["Debit balance"].ToString(), 8)), 8);
                    dr["Credit balance"] = Math.Round((MyDORVOTRO_Tools.GetDoubleValue(table1.Rows[row]["Credit balance"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(table2.Rows[row]["Credit balance"].ToString(), 8)), 8);
                    dr["Debit equivalent balance"] = Math.Round((MyDORVOTRO_Tools.GetDoubleValue(table1.Rows[row]["Debit equivalent balance"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(table2.Rows[row]["Debit equivalent balance"].ToString(), 8)), 8);
                    dr["Credit equivalent balance"] = Math.Round((MyDORVOTRO_Tools.GetDoubleValue(table1.Rows[row]["Credit equivalent balance"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(table2.Rows[row]["Credit equivalent balance"].ToString(), 8)), 8);
                    dr["Debit equivalent2 balance"] = Math.Round((MyDORVOTRO_Tools.GetDoubleValue(table1.Rows[row]["Debit equivalent2 balance"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(table2.Rows[row]["Debit equivalent2 balance"].ToString(), 8)), 8);
                    dr["Credit equivalent2 balance"] = Math.Round((MyDORVOTRO_Tools.GetDoubleValue(table1.Rows[row]["Credit equivalent2 balance"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(table2.Rows[row]["Credit equivalent2 balance"].ToString(), 8)), 8);
                    dr["Stock balance"] = Math.Round((MyDORVOTRO_Tools.GetDoubleValue(table1.Rows[row]["Stock balance"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(table2.Rows[row]["Stock balance"].ToString(), 8)), 8);
                    tableOut.Rows.Add(dr);
                }
                else
                {
                    // Each table's last row is excluded. With 5 and 3 rows, table1 rows 1 to 3 and
                    // table2 row 1 are imported, and table1 row 4 and table2 row 2 are dropped.
                    if (row < table1.Rows.Count - 1)
                    {
                        tableOut.ImportRow(table1.Rows[row]);
                    }

                    if (row < table2.Rows.Count - 1)
                    {
                        tableOut.ImportRow(table2.Rows[row]);
                    }
                }
            }

            double DebitBalance = 0;
            double DebitEquiv = 0;
            double DebitEquiv2 = 0;
            double StockBalance = 0;
            double RTotalDebit = 0;
            double RTotalDebitEquiv = 0;
            double RTotalDebitEquiv2 = 0;
            double RTotalCredit = 0;
            double RTotalCreditEquiv = 0;
            double RTotalCreditEquiv2 = 0;

            // ToTable returns a new table in the sorted order, so tableOut is replaced and later
            // row indexes follow transaction date, transaction ID and entry ID.
            tableOut.DefaultView.Sort = "Transaction date ASC, OA_TransactionsID ASC, OA_EntriesID ASC";
            tableOut = tableOut.DefaultView.ToTable();
            // The running balances start from whatever row sits first after sorting. Each starts
            // as debit minus credit, so debit 0 and credit 50 gives -50.
            DebitBalance = Math.Round((MyDORVOTRO_Tools.GetDoubleValue(tableOut.Rows[0]["Debit balance"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(tableOut.Rows[0]["Credit balance"].ToString(), 8)), 8);
            DebitEquiv = Math.Round((MyDORVOTRO_Tools.GetDoubleValue(tableOut.Rows[0]["Debit equivalent balance"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(tableOut.Rows[0]["Credit equivalent balance"].ToString(), 8)), 8);
            DebitEquiv2 = Math.Round((MyDORVOTRO_Tools.GetDoubleValue(tableOut.Rows[0]["Debit equivalent2 balance"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(tableOut.Rows[0]["Credit equivalent2 balance"].ToString(), 8)), 8);
            StockBalance = MyDORVOTRO_Tools.GetDoubleValue(tableOut.Rows[0]["Stock balance"].ToString(), 8);

            // Row 0 is the seed and is not rewritten.
            for (int row = 1; row < tableOut.Rows.Count; row++)
            {
                DataRow dr = tableOut.Rows[row];
                // Delay is compared as text, so only a value printing as "True" is skipped. An
                // empty or DBNull value counts as a normal entry.
                if (dr["Delay"].ToString() != "True")
                {
                    // Each row's difference is rounded to 8 places before it is added. The running
                    // sum itself is not rounded again.
                    DebitBalance = DebitBalance + Math.Round((MyDORVOTRO_Tools.GetDoubleValue(dr["Debit amount"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(dr["Credit amount"].ToString(), 8)), 8);
                    DebitEquiv = DebitEquiv + Math.Round((MyDORVOTRO_Tools.GetDoubleValue(dr["Debit equivalent"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(dr["Credit equivalent"].ToString(), 8)), 8);
                    DebitEquiv2 = DebitEquiv2 + Math.Round((MyDORVOTRO_Tools.GetDoubleValue(dr["Debit equivalent2"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(dr["Credit equivalent2"].ToString(), 8)), 8);
                    StockBalance = StockBalance + Math.Round((MyDORVOTRO_Tools.GetDoubleValue(dr["Debit stock"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(dr["Credit stock"].ToString(), 8)), 8);
                 }

                // A positive net value goes to the debit column. Zero or a negative value goes to
                // the credit column as its absolute value, so -20 is written as credit 20 and 0 as
                // credit 0. The other side of the row is set to 0.
                if (DebitBalance > 0)
                {
                    dr["Debit balance"] = DebitBalance;
                    dr["Credit balance"] = 0.0;
                }
                else
                {
                    dr["Credit balance"] = -DebitBalance;
                    dr["Debit balance"] = 0.0;
                }
                if (DebitEquiv > 0)
                {
                    dr["Debit equivalent balance"] = DebitEquiv;
                    dr["Credit equivalent balance"] = 0.0;
                }
                else
                {
                    dr["Credit equivalent balance"] = -DebitEquiv;
                    dr["Debit equivalent balance"] = 0.0;
                }
                if (DebitEquiv2 > 0)
                {
                    dr["Debit equivalent2 balance"] = DebitEquiv2;
                    dr["Credit equivalent2 balance"] = 0.0;
                }
                else
                {
                    dr["Credit equivalent2 balance"] = -DebitEquiv2;
                    dr["Debit equivalent2 balance"] = 0.0;
                }

                // Every row gets the current running balances, including delayed rows, which show
                // the balance carried from the rows before them.
                dr["Stock balance"] = StockBalance;
                // The movement totals cover only non-delayed rows from index 1 on, so the amounts
                // of the seed row are not included.
                if (dr["Delay"].ToString() != "True")
                {
                    RTotalDebit = RTotalDebit + Math.Round((MyDORVOTRO_Tools.GetDoubleValue(dr["Debit amount"].ToString(), 8)), 8);
                    RTotalDebitEquiv = RTotalDebitEquiv + Math.Round((MyDORVOTRO_Tools.GetDoubleValue(dr["Debit equivalent"].ToString(), 8)), 8);
                    RTotalDebitEquiv2 = RTotalDebitEquiv2 + Math.Round((MyDORVOTRO_Tools.GetDoubleValue(dr["Debit equivalent2"].ToString(), 8)), 8);
                    RTotalCredit = RTotalCredit + Math.Round((MyDORVOTRO_Tools.GetDoubleValue(dr["Credit amount"].ToString(), 8)), 8);
                    RTotalCreditEquiv = RTotalCreditEquiv + Math.Round((MyDORVOTRO_Tools.GetDoubleValue(dr["Credit equivalent"].ToString(), 8)), 8);
                    RTotalCreditEquiv2 = RTotalCreditEquiv2 + Math.Round((MyDORVOTRO_Tools.GetDoubleValue(dr["Credit equivalent2"].ToString(), 8)), 8);
                }
            }

            // The closing row carries the final running balances and the movement totals. SortType 2
            // and "Final" mark it as the totals row.
            DataRow DR = tableOut.NewRow();

            // Only one side of each balance pair is set here. The other side keeps the column
            // default, unlike the loop above, which writes 0.0.
            if (DebitBalance > 0)
            {
                DR["Debit balance"] = DebitBalance;
            }
            else
            {
                DR["Credit balance"] = -DebitBalance;
            }
            if (DebitEquiv > 0)
            {
                DR["Debit equivalent balance"] = DebitEquiv;
            }
            else
            {
                DR["Credit equivalent balance"] = -DebitEquiv;
            }

            if (DebitEquiv2 > 0)
            {
                DR["Debit equivalent2 balance"] = DebitEquiv2;
            }
            else
            {
                DR["Credit equivalent2 balance"] = -DebitEquiv2;
            }

            DR["Stock balance"] = StockBalance;
            // The totals row holds the summed movements of the included rows, not a single entry's
            // amounts.
            DR["Debit amount"] = RTotalDebit;
            DR["Debit equivalent"] = RTotalDebitEquiv;
            DR["Debit equivalent2"] = RTotalDebitEquiv2;
            DR["Credit amount"] = RTotalCredit;
            DR["Credit equivalent"] = RTotalCreditEquiv;
            DR["Credit equivalent2"] = RTotalCreditEquiv2;
            DR["Main entry"] = false;
            DR["Correspondent account"] = "Final";
            DR["Delay"] = false;
            DR["Documental confirm"] = false;
            DR["SortType"] = 2;
            // The row is added after sorting, so it stays last in the returned table.
            tableOut.Rows.Add(DR);

            return tableOut;
        }


    }
}
