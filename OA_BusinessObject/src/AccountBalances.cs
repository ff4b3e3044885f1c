/*
 * Builds an account-balance list: it reads account rows from a view, sums journal entries per
 * account, cost centre, cost unit and currency up to a cut-off date, and writes those sums into
 * the account rows. GetDataTable calls ListFillData, which sets up five query slots. ListRefresh
 * then runs PreAction for the sale-unit settings, builds the entries SQL, reads all five tables in
 * one call, and passes them to FillBalancesByID and RemoveZeroResults. The query arrays, lookup
 * tables, unit settings and name caches live in fields, so ListFillData must run before
 * ListRefresh, and an instance serves one refresh at a time.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Linq;
using System.Runtime.InteropServices;

//WARNING THIS IS AN DORVOTRO ASSEMBLY !!!
//ANY MODIFICATION IN THIS SOURCE CODE WILL BROKE THE DORVOTRO ASSEMBLY

namespace OA_BusinessObject
{
    /// <summary>
    /// Exposed to COM. Every call mutates the instance fields below, so results from one refresh
    /// stay in EntriesForBalance and the lookup tables until the next refresh overwrites them.
    /// </summary>
    [ComVisible(true)]
    public class AccountBalances
    {
        /// <summary>
        /// Used as the account source in both the list query and the entries subquery, and as the
        /// key for looking up the view's SQL text on SQL Server Compact.
        /// </summary>
        public string ViewName = "ViewAccountBalances";
        public string TableName = "OA_Accounts";
        public string IDFieldName = "OA_AccountsID";
        /// <summary>
        /// Loaded in PreAction from the first matching account's OA_ItemsID to supply the sale-unit
        /// settings for the whole list.
        /// </summary>
        private Item MyItem = new Item();
        private string SaleUnit = "";
        /// <summary>
        /// Factor applied to the summed stock when a single-register item is shown in its sale
        /// unit; 1 leaves the stock unchanged.
        /// </summary>
        private double StockRegisterRate = 1;

        private DataBase ActiveDatabase;
        private bool IsExternalDBTransaction;
        private GalmeBex.DORVOTRO_Tools MyDORVOTRO_Tools = new GalmeBex.DORVOTRO_Tools();
        private DataTable Entries = new DataTable();
        private DataTable CostCentres = new DataTable();
        private DataTable CostUnits = new DataTable();
        private DataTable Currencies = new DataTable();
        /// <summary>
        /// Public so callers can inspect the grouped entry sums from the last refresh, one row per
        /// account, cost centre, cost unit and currency.
        /// </summary>
        public DataTable EntriesForBalance = new DataTable();

        /// <summary>
        /// Slots 0 to 4 are read by index in ListRefresh: 0 accounts view, 1 grouped entries, 2
        /// cost centres, 3 cost units, 4 currencies.
        /// </summary>
        private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private DataTable[] WorkingDataTableForList;

        /// <summary>
        /// Single-slot query used only by PreAction to fetch the first matching account row.
        /// </summary>
        private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForPreList;
        private DataTable[] WorkingDataTableForPreList;

        private SqlDataAdapter DBSqlDataAdapter;
        private SqlCeDataAdapter DBCeSqlCeDataAdapter;

        private int OA_StockUnitsID_SaleUnit = 0;
        private bool HasDoubleRegisterUnit = false;

        private string AllCombineParenIDs;

        /// <summary>
        /// Convenience wrapper that unpacks pDPCC.Structure and returns the list. The boolean
        /// result is not passed on, so after a failed refresh the returned table is empty or holds
        /// account rows without balance columns filled in.
        /// </summary>
        public DataTable GetDataTable(DataBase pActiveDataBase, DPCC pDPCC, int pExcludeOA_TransactionsID = 0, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "", bool IgnoreCheckStartDate = false,bool IncludeBalanceDateTransactions = false, int ReportType = 0, bool ShowResultsInSaleUnit = false)
        {
            DataTable ListDataTable = new DataTable();

            ListFillData(pActiveDataBase, ref ListDataTable, pDPCC.Structure, ReportType, pExcludeOA_TransactionsID, SELECT_TOP_RecordsCount , Filter_String, SORT_String, IgnoreCheckStartDate, IncludeBalanceDateTransactions, ShowResultsInSaleUnit);

            return ListDataTable;
        }

        /// <summary>
        /// Allocates fresh query descriptors on every call, then delegates to ListRefresh. The
        /// entries SQL in slot 1 is left empty here because it depends on the permission filter and
        /// the unit settings that ListRefresh resolves first.
        /// </summary>
        public bool ListFillData(DataBase pActiveDatabase, ref DataTable ListDataTable, GalmeBex.DPCCstruct pDPCCstruct, int ReportType = 0, int pExcludeOA_TransactionsID = 0, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "", bool IgnoreCheckStartDate = false, bool IncludeBalanceDateTransactions = false, bool ShowResultsInSaleUnit = false)
        {
            ActiveDatabase = pActiveDatabase;

            MySaveDataToDatabaseForList = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[5];
            WorkingDataTableForList = new DataTable[5];

            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            // An empty sort falls back to ordering by account name.
            MySaveDataToDatabaseForList[0].ORDERBY_String = (SORT_String == "" ? " [Account] " : SORT_String);
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
            MySaveDataToDatabaseForList[0].TableIsNotForUpdate = true;

            MySaveDataToDatabaseForList[1].TableName = "OA_Entries";
            MySaveDataToDatabaseForList[1].ID_FieldName = "OA_EntriesID";
            MySaveDataToDatabaseForList[1].TableIsNotForUpdate = true;

            // Slots 2 to 4 are plain id-to-name lookups used by GetCostCentre, GetCostUnit and
            // GetCurrency.
            MySaveDataToDatabaseForList[2].SQL_SELECT_String = "SELECT OA_CostCentreID,Name From OA_CostCentre";
            MySaveDataToDatabaseForList[2].TableIsNotForUpdate = true;
            
            MySaveDataToDatabaseForList[3].SQL_SELECT_String = "SELECT OA_CostUnitID,Name From OA_CostUnit";
            MySaveDataToDatabaseForList[3].TableIsNotForUpdate = true;
            
            MySaveDataToDatabaseForList[4].SQL_SELECT_String = "SELECT OA_CurrenciesID,Currency From OA_Currencies";
            MySaveDataToDatabaseForList[4].TableIsNotForUpdate = true;
            
            return ListRefresh(ref ListDataTable, Filter_String, SORT_String, pDPCCstruct, ReportType, pExcludeOA_TransactionsID, IgnoreCheckStartDate, IncludeBalanceDateTransactions,ShowResultsInSaleUnit);
        }

        /// <summary>
        /// Reads only the first account matching the filter and sort, and takes its item's unit
        /// settings for the whole list. Returns false only when the read itself fails.
        /// </summary>
        private bool PreAction(string Filter_String, string SORT_String)
        {
            // Reset first so settings from a previous refresh do not carry over when the first row
            // has no item or the item cannot be loaded.
            SaleUnit = "";
            OA_StockUnitsID_SaleUnit = 0;
            StockRegisterRate = 1;
            HasDoubleRegisterUnit = false;

            MySaveDataToDatabaseForPreList = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[2];
            WorkingDataTableForPreList = new DataTable[2];

            MySaveDataToDatabaseForPreList[0].TableName = ViewName;
            MySaveDataToDatabaseForPreList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForPreList[0].ORDERBY_String = (SORT_String == "" ? " [Account] " : SORT_String);
            MySaveDataToDatabaseForPreList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForPreList[0].SELECT_TOP_RecordsCount = 1;
            MySaveDataToDatabaseForPreList[0].TableIsNotForUpdate = true;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForPreList, WorkingDataTableForPreList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);

                return false;
            }

            if (WorkingDataTableForPreList[0].Rows.Count != 0)
            {
                int OA_ItemsID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTableForPreList[0].Rows[0]["OA_ItemsID"].ToString());

                if (MyItem.Get(OA_ItemsID, ActiveDatabase))
                {
                    SaleUnit = MyItem.SaleUnit;

                    OA_StockUnitsID_SaleUnit = MyItem.OA_StockUnitsID_SaleUnit;

                    HasDoubleRegisterUnit = MyItem.HasDoubleRegisterUnit;

                    // A conversion rate is needed only for single-register items that have a sale
                    // unit. Double-register items store the sale-unit quantity directly and are
                    // summed from Quantity instead.
                    if (!HasDoubleRegisterUnit &&
                        MyItem.OA_StockUnitsID_SaleUnit != 0)
                    {
                        StockRegisterRate = MyItem.StockRegisterRate(OA_StockUnitsID_SaleUnit);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Requires ListFillData to have allocated MySaveDataToDatabaseForList. Returns false on a
        /// read failure or a non-leaf first row, and true otherwise, including when the start-date
        /// check blanks the list.
        /// </summary>
        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String, GalmeBex.DPCCstruct pDPCCstruct, int ReportType, int pExcludeOA_TransactionsID = 0, bool IgnoreCheckStartDate = false, bool IncludeBalanceDateTransactions = false, bool ShowResultsInSaleUnit = false)
        {
            if (!PreAction(Filter_String, SORT_String))
            {
                return false;
            }

            // Must run before the entries SQL is built, because ConstrucesEntriesSELECTForBalances
            // reads this permission-filtered WHERE string to limit the entries subquery.
            MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String, -1); //Check User Rights Filters
            // Quantity is summed only when the item keeps a separate sale-unit register and the
            // caller asked for sale units. In all other cases Stock is summed and scaled later in
            // FillBalancesByID.
            MySaveDataToDatabaseForList[1].SQL_SELECT_String = ConstrucesEntriesSELECTForBalances(pDPCCstruct, pExcludeOA_TransactionsID, IncludeBalanceDateTransactions, (HasDoubleRegisterUnit && ShowResultsInSaleUnit));

            // A cut-off date before the accounting start date logs error 51124 and forces the view
            // to return no rows. The entries SQL is already built, so it is unaffected, but with
            // no account rows FillBalancesByID writes nothing.
            if (!IgnoreCheckStartDate)
            {
                Tools MyTools = new Tools();

                if (!MyTools.CheckStartDate(ActiveDatabase, pDPCCstruct.Date))
                {
                    ActiveDatabase.ErrorAdd(51124, "", "<T>Date</T> <d>" + pDPCCstruct.Date + "</d>\n<T>Start date</T> <d>" + MyTools.GetStartDate(ActiveDatabase) + "</d>", MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);

                    MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                }
            }

            // One call fills all five working tables in slot order.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {   
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber , "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
                // Re-reads with an always-false condition and no ORDER BY so the caller still gets
                // a table with the view's columns and no rows. The result of this second read is
                // not checked.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";

                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                try
                {
                    ListDataTable = WorkingDataTableForList[0];
                }
                catch { }

                return false;
            }
            
            ListDataTable = WorkingDataTableForList[0];

            // Balances are defined only for leaf accounts, so a non-leaf first row aborts with
            // error 51029. Only the first row is checked.
            if (ListDataTable.Rows.Count > 0 &&
                !MyDORVOTRO_Tools.GetBooleanValue(ListDataTable.Rows[0]["Leaf"].ToString()))
            {
                ActiveDatabase.ErrorAdd(51029, "", MyDORVOTRO_Tools.ErrorDescription, Filter_String, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);

                return false;
            }
            
            // These assignments must come before FillBalancesByID, which reads them through the
            // lookup helpers.
            EntriesForBalance = WorkingDataTableForList[1];
            CostCentres = WorkingDataTableForList[2];
            CostUnits = WorkingDataTableForList[3];
            Currencies = WorkingDataTableForList[4];
            
            FillBalancesByID(ref ListDataTable, pDPCCstruct, ReportType, ShowResultsInSaleUnit);

            RemoveZeroResults(ref ListDataTable, pDPCCstruct);
            
            // Rows added by FillBalancesByID and rows marked deleted by RemoveZeroResults are
            // committed here, so the caller gets no pending changes and no deleted rows.
            ListDataTable.AcceptChanges();
            
            return true;
        }

        /// <summary>
        /// Builds a grouped SUM over OA_Entries joined to transactions and accounts, restricted to
        /// leaf accounts that pass the current view filter. The result has one row per account,
        /// cost centre, cost unit and currency, ordered the same way so the name caches hit on
        /// consecutive rows.
        /// </summary>
        private string ConstrucesEntriesSELECTForBalances(GalmeBex.DPCCstruct pDPCCstruct, int pExcludeOA_TransactionsID, bool IncludeBalanceDateTransactions, bool ShowResultsInSaleUnit)
        {
            string Expression = "SELECT SUM(E.Amount) AS Amount,SUM(E.Equivalent) AS Equivalent,SUM(E.Equivalent2) AS Equivalent2," +
                      ((ShowResultsInSaleUnit) ?
                            "SUM(E.Quantity) AS Stock" :
                            "SUM(E.Stock) AS Stock") +
                      ",E.OA_AccountsID,E.OA_CurrenciesID,E.OA_CostCentreID,E.OA_CostUnitID" +
                      " FROM [OA_Accounts] AS [A] RIGHT JOIN ([OA_Transactions] AS [T] RIGHT JOIN [OA_Entries] AS [E] ON [T].[OA_TransactionsID] = [E].[OA_TransactionsID]) ON [A].[OA_AccountsID] = [E].[OA_AccountsID]";

            // The filtered and unfiltered branches differ only in whether the view's WHERE string
            // is merged in before [Leaf]=1. Both leave an open WHERE clause that
            // ConstructEntriesWHERE extends with AND terms.
            if (MySaveDataToDatabaseForList[0].WHERE_String != "")
            {
                Expression += " WHERE [A].[OA_AccountsID] IN (SELECT [OA_AccountsID]" +
                                " FROM ";
                // SQL Server Compact has no views, so the view's stored SELECT text is inlined as
                // a derived table aliased with the view name.
                if (ActiveDatabase.isDBCompactEdition)
                {
                    Expression += " (" + getViewDeclaration() + ") AS " +
                                        MySaveDataToDatabaseForList[0].TableName + 
                                        " " + 
                                        MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String) + " AND [Leaf]=1 )";
                }
                else
                {
                    Expression += " " + 
                                    MySaveDataToDatabaseForList[0].TableName + 
                                    " " +
                                    MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String) + " AND [Leaf]=1 )";
                }
            }
            else
            {
                Expression += " WHERE [A].[OA_AccountsID] IN (SELECT [OA_AccountsID]" +
                                " FROM ";

                if (ActiveDatabase.isDBCompactEdition)
                {
                    Expression += " (" + getViewDeclaration() + ") AS " +
                        MySaveDataToDatabaseForList[0].TableName + 
                        " WHERE [Leaf]=1 )";
                }
                else
                {
                    Expression += " " + 
                        MySaveDataToDatabaseForList[0].TableName + 
                        " WHERE [Leaf]=1) ";
                }
            }

            Expression = Expression + ConstructEntriesWHERE(pDPCCstruct, pExcludeOA_TransactionsID, IncludeBalanceDateTransactions);

            Expression += " GROUP BY E.OA_AccountsID,E.OA_CostCentreID,E.OA_CostUnitID,E.OA_CurrenciesID";
            Expression += " ORDER BY E.OA_AccountsID,E.OA_CostCentreID,E.OA_CostUnitID,E.OA_CurrenciesID";
            
            return Expression;
        }

        /// <summary>
        /// Reads the view's SELECT text from OA_Views by name, with single quotes doubled, over the
        /// Compact connection. It is only called on the Compact path.
        /// </summary>
        private string getViewDeclaration()
        {
            return MyDORVOTRO_Tools.GetValue("ViewDeclaration",
                                         "OA_Views",
                                         " ViewName =N'" + ViewName.Replace("'", "''") + "'",
                                         ActiveDatabase.DBCeConnection,
                                         ActiveDatabase.CommandTimeout,
                                         ActiveDatabase.oCeTrans);
        }

        /// <summary>
        /// Every term starts with AND because the caller has already opened the WHERE clause.
        /// Deferred transactions (Delay other than 0) are never counted.
        /// </summary>
        private string ConstructEntriesWHERE(GalmeBex.DPCCstruct pDPCCstruct, int pExcludeOA_TransactionsID, bool IncludeBalanceDateTransactions)
        {
            string StrWHERE = "";

            StrWHERE += " AND [T].[Delay]=0 ";

            // Takes the whole balance day regardless of the time part of Date. A Date of day D at
            // 14:30 becomes TransactionDate < D+1 at 00:00.
            if (IncludeBalanceDateTransactions)
            {
                DateTime Dt3 = new DateTime(pDPCCstruct.Date.Year,
                                            pDPCCstruct.Date.Month,
                                            pDPCCstruct.Date.Day).AddDays(1);
                StrWHERE += " AND [T].[TransactionDate]<" + MyDORVOTRO_Tools.SQLDateTime(Dt3, ActiveDatabase.isDBCompactEdition);
            }
            else if (pExcludeOA_TransactionsID != 0)
            {
                StrWHERE += " AND ([T].[TransactionDate]<" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.Date, ActiveDatabase.isDBCompactEdition) + 
                                " OR" +
                                " ([T].[TransactionDate]=" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.Date, ActiveDatabase.isDBCompactEdition) +
                                " AND [T].[OA_TransactionsID]<" + pExcludeOA_TransactionsID.ToString() + "))";
            }
            else
            {
                StrWHERE += " AND [T].[TransactionDate]<=" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.Date, ActiveDatabase.isDBCompactEdition);
            }

            // Also applied in the IncludeBalanceDateTransactions case, where the date term alone
            // would still count the excluded transaction.
            if (pExcludeOA_TransactionsID != 0)
            {
                StrWHERE += " AND [T].[OA_TransactionsID]<>" + pExcludeOA_TransactionsID;
            }

            return StrWHERE;
        }

        /// <summary>
        /// RowsCount is captured before the loop so the extra rows appended for further entry
        /// groups are not revisited. Account rows with no matching entries are left as read from
        /// the view.
        /// </summary>
        private void FillBalancesByID(ref DataTable ListDataTable, GalmeBex.DPCCstruct pDPCCstruct, int ReportType, bool ShowResultsInSaleUnit)
        {
            // The name caches are cleared because the lookup tables were just reloaded and an old
            // cached id could map to a stale name.
            lCostCentre = "";
            lCostUnit = "";
            lCurrency = "";
            lOA_CostCentreID = "";
            lOA_CostUnitID = "";
            lOA_CurrenciesID = "";

            int RowsCount = ListDataTable.Rows.Count;

            for (int I = 0; I < RowsCount; I++)
            {
                DataRow ltDr = ListDataTable.Rows[I];
                
                // The account id is compared as a quoted literal in a DataTable filter expression.
                DataRow[] Drs = EntriesForBalance.Select("OA_AccountsID = '" + 
                                                            ltDr["OA_AccountsID"].ToString() + 
                                                            "'");
                
                if (Drs.Length > 0)
                {
                    for(int J = 0; J < Drs.Length; J++)
                    {
                        // The first entry group is written into the existing account row. Each
                        // further group gets a new row copying the account columns, so an account
                        // with entries in two currencies yields two rows.
                        if (J != 0)
                        {
                            ltDr = ListDataTable.NewRow();
                            ltDr["Account"] = ListDataTable.Rows[I]["Account"];
                            ltDr["Unit"] = ListDataTable.Rows[I]["Unit"];
                            ltDr["OA_AccountsID"] = ListDataTable.Rows[I]["OA_AccountsID"];
                            ltDr["ParentID"] = ListDataTable.Rows[I]["ParentID"];
                            ltDr["Close"] = ListDataTable.Rows[I]["Close"];
                            ltDr["Leaf"] = ListDataTable.Rows[I]["Leaf"];
                            ltDr["Level"] = ListDataTable.Rows[I]["Level"];
                            ltDr["Type"] = ListDataTable.Rows[I]["Type"];
                            ltDr["WriteOffMethod"] = ListDataTable.Rows[I]["WriteOffMethod"];
                            ltDr["NonBalance"] = ListDataTable.Rows[I]["NonBalance"];
                            ltDr["OA_DebitorCreditor"] = ListDataTable.Rows[I]["OA_DebitorCreditor"];
                            ltDr["OA_ItemsID"] = ListDataTable.Rows[I]["OA_ItemsID"];
                        }

                        ltDr["OA_AccountsID"] = Drs[J]["OA_AccountsID"];
                        ltDr["OA_CurrenciesID"] = Drs[J]["OA_CurrenciesID"];
                        ltDr["OA_CostCentreID"] = Drs[J]["OA_CostCentreID"];
                        ltDr["OA_CostUnitID"] = Drs[J]["OA_CostUnitID"];

                        ltDr["Cost centre"] = GetCostCentre(Drs[J]["OA_CostCentreID"].ToString());
                        ltDr["Cost unit"] = GetCostUnit(Drs[J]["OA_CostUnitID"].ToString());
                        ltDr["Currency"] = GetCurrency(Drs[J]["OA_CurrenciesID"].ToString());

                        // ReportType 0 splits each sum into debit and credit columns by sign.
                        // Amount 120 goes to Debit balance, and Amount -150.5 becomes Credit
                        // balance 150.5. A zero sum lands in the credit column as 0. Other report
                        // types keep the signed sums in single columns.
                        if (ReportType == 0)
                        {
                            if (MyDORVOTRO_Tools.GetDoubleValue(Drs[J]["Amount"].ToString()) > 0)
                            {
                                ltDr["Debit balance"] = MyDORVOTRO_Tools.GetDoubleValue(Drs[J]["Amount"].ToString());
                            }
                            else
                            {
                                ltDr["Credit balance"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(Drs[J]["Amount"].ToString()) * -1, 8);
                            }

                            if (MyDORVOTRO_Tools.GetDoubleValue(Drs[J]["Equivalent"].ToString()) > 0)
                            {
                                ltDr["Debit equivalent"] = MyDORVOTRO_Tools.GetDoubleValue(Drs[J]["Equivalent"].ToString());
                            }
                            else
                            {
                                ltDr["Credit equivalent"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(Drs[J]["Equivalent"].ToString()) * -1, 8);
                            }
                            if (MyDORVOTRO_Tools.GetDoubleValue(Drs[J]["Equivalent2"].ToString()) > 0)
                            {
                                ltDr["Debit equivalent2"] = MyDORVOTRO_Tools.GetDoubleValue(Drs[J]["Equivalent2"].ToString());
                            }
                            else
                            {
                                ltDr["Credit equivalent2"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(Drs[J]["Equivalent2"].ToString()) * -1, 8);
                            }
                        }
                        else
                        {
                            ltDr["Balance"] = MyDORVOTRO_Tools.GetDoubleValue(Drs[J]["Amount"].ToString());
                            ltDr["Equivalent"] = MyDORVOTRO_Tools.GetDoubleValue(Drs[J]["Equivalent"].ToString());
                            ltDr["Equivalent2"] = MyDORVOTRO_Tools.GetDoubleValue(Drs[J]["Equivalent2"].ToString());
                        }

                        // For single-register items the summed stock is scaled by
                        // StockRegisterRate, so stock 10 at rate 12 shows 120. For double-register
                        // items the query already summed Quantity, so no scaling is applied.
                        if (ShowResultsInSaleUnit)
                        {
                            if (OA_StockUnitsID_SaleUnit != 0)
                            {
                                ltDr["Unit"] = SaleUnit;
                            }

                            if (!HasDoubleRegisterUnit)
                            {
                                ltDr["Stock balance"] = MyDORVOTRO_Tools.GetDoubleValue(Drs[J]["Stock"].ToString()) * StockRegisterRate;
                            }
                            else
                            {
                                ltDr["Stock balance"] = MyDORVOTRO_Tools.GetDoubleValue(Drs[J]["Stock"].ToString());
                            }
                        }
                        else
                        {
                            ltDr["Stock balance"] = MyDORVOTRO_Tools.GetDoubleValue(Drs[J]["Stock"].ToString());
                        }

                        // Unit costs use the raw summed Stock from the entries row, not the
                        // possibly scaled Stock balance. Amount 500 over stock 20 gives 25. A zero
                        // stock leaves the unit-cost columns unset, avoiding division by zero.
                        if (MyDORVOTRO_Tools.GetDoubleValue(Drs[J]["Stock"].ToString()) != 0)
                        {
                            ltDr["Unit cost"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(Drs[J]["Amount"].ToString()) / MyDORVOTRO_Tools.GetDoubleValue(Drs[J]["Stock"].ToString()), 8);
                            ltDr["Unit cost by equivalent"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(Drs[J]["Equivalent"].ToString()) / MyDORVOTRO_Tools.GetDoubleValue(Drs[J]["Stock"].ToString()), 8);
                            ltDr["Unit cost by equivalent2"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(Drs[J]["Equivalent2"].ToString()) / MyDORVOTRO_Tools.GetDoubleValue(Drs[J]["Stock"].ToString()), 8);
                        }

                        // Computed after all balance columns are written, because it reads them
                        // back from the row.
                        ltDr["HasResult"] = DetectHasRezult(ltDr, pDPCCstruct, ReportType);

                        // Only the extra rows are added. The first group updated a row that is
                        // already in the table.
                        if (J != 0)
                        {
                            ListDataTable.Rows.Add(ltDr);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A row has a result if shown stock is nonzero or any amount column relevant to the chosen
        /// currency mode is nonzero. GetDoubleValue is applied to every column read, including ones
        /// this report type never filled.
        /// </summary>
        private bool DetectHasRezult(DataRow Dr, GalmeBex.DPCCstruct pDPCCstruct, int ReportType)
        {
            if (pDPCCstruct.ShowStockValues
                && MyDORVOTRO_Tools.GetDoubleValue(Dr["Stock balance"].ToString()) != 0)
            {
                return true;
            }

            if (ReportType == 0)
            {
                if (pDPCCstruct.CurrenciesIDs == "0")
                {
                    if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Debit equivalent"].ToString()) != 0)
                    {
                        return true;
                    }
                    else if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Credit equivalent"].ToString()) != 0)
                    {
                        return true;
                    }
                }

                // CurrenciesIDs "-1" looks only at the second equivalent. Any other value looks at
                // the balance and first equivalent, and at the second equivalent only under a
                // dual-register-currency license.
                if (pDPCCstruct.CurrenciesIDs == "-1")
                {
                    if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Debit equivalent2"].ToString()) != 0)
                    {
                        return true;
                    }
                    else if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Credit equivalent2"].ToString()) != 0)
                    {
                        return true;
                    }
                }
                else
                {
                    if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Debit balance"].ToString()) != 0)
                    {
                        return true;
                    }
                    else if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Credit balance"].ToString()) != 0)
                    {
                        return true;
                    }
                    else if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Debit equivalent"].ToString()) != 0)
                    {
                        return true;
                    }
                    else if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Credit equivalent"].ToString()) != 0)
                    {
                        return true;
                    }

                    if (ActiveDatabase.LicenseType == GalmeBex.LicenseCurrencyTypeENUM.LicenseTypeENUM_DualRegisterCurrency)
                    {
                        if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Debit equivalent2"].ToString()) != 0)
                        {
                            return true;
                        }
                        else if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Credit equivalent2"].ToString()) != 0)
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                if (pDPCCstruct.CurrenciesIDs == "0")
                {
                    if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Equivalent"].ToString()) != 0)
                    {
                        return true;
                    }
                }

                if (pDPCCstruct.CurrenciesIDs == "-1")
                {
                    if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Equivalent2"].ToString()) != 0)
                    {
                        return true;
                    }
                }
                else
                {
                    if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Balance"].ToString()) != 0)
                    {
                        return true;
                    }
                    else if(MyDORVOTRO_Tools.GetDoubleValue(Dr["Equivalent"].ToString()) != 0)
                    {
                        return true;
                    }

                    if (ActiveDatabase.LicenseType == GalmeBex.LicenseCurrencyTypeENUM.LicenseTypeENUM_DualRegisterCurrency)
                    {
                        if (MyDORVOTRO_Tools.GetDoubleValue(Dr["Equivalent2"].ToString()) != 0)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Single-entry cache of the last resolved id and name. Entries arrive sorted, so repeated
        /// ids on consecutive rows skip the table search.
        /// </summary>
        private string lOA_CostCentreID = "";
        private string lCostCentre = "";
        /// <summary>
        /// Returns "" for an unknown id without touching the cache, so a following valid id still
        /// triggers a lookup.
        /// </summary>
        private string GetCostCentre(string pOA_CostCentreID)
        {
            if (lOA_CostCentreID == pOA_CostCentreID)
            {
                return lCostCentre;
            }

            int RowIndex = MyDORVOTRO_Tools.FindInDataTable(CostCentres, "OA_CostCentreID", pOA_CostCentreID);
            if (RowIndex != -1)
            {
                lCostCentre = CostCentres.Rows[RowIndex]["Name"].ToString();
                lOA_CostCentreID = pOA_CostCentreID;

                return lCostCentre;
            }

            return "";
        }

        private string lOA_CostUnitID = "";
        private string lCostUnit = "";
        /// <summary>
        /// Same single-entry caching as GetCostCentre, over the cost-unit table.
        /// </summary>
        private string GetCostUnit(string pOA_CostUnitID)
        {
            if (lOA_CostUnitID == pOA_CostUnitID)
            {
                return lCostUnit;
            }

            int RowIndex = MyDORVOTRO_Tools.FindInDataTable(CostUnits, "OA_CostUnitID", pOA_CostUnitID);
            if (RowIndex != -1)
            {
                lCostUnit = CostUnits.Rows[RowIndex]["Name"].ToString();
                lOA_CostUnitID = pOA_CostUnitID;

                return lCostUnit;
            }

            return "";
        }

        private string lOA_CurrenciesID = "";
        private string lCurrency = "";
        /// <summary>
        /// Same single-entry caching, over the currencies table and its Currency column.
        /// </summary>
        private string GetCurrency(string pOA_CurrenciesID)
        {
            if (lOA_CurrenciesID == pOA_CurrenciesID)
            {
                return lCurrency;
            }

            int RowIndex = MyDORVOTRO_Tools.FindInDataTable(Currencies, "OA_CurrenciesID", pOA_CurrenciesID);
            if (RowIndex != -1)
            {
                lCurrency = Currencies.Rows[RowIndex]["Currency"].ToString();
                lOA_CurrenciesID = pOA_CurrenciesID;

                return lCurrency;
            }

            return "";
        }

        /// <summary>
        /// Runs only when zero rows are not wanted. It walks backwards because deleting a row added
        /// in FillBalancesByID removes it from the collection immediately, which would shift later
        /// indexes in a forward loop. Unchanged rows are only marked deleted until AcceptChanges.
        /// </summary>
        private void RemoveZeroResults(ref DataTable ListDataTable, GalmeBex.DPCCstruct pDPCCstruct)
        {
            if (!pDPCCstruct.ShowZeroResults)
            {
                for (int RowIndex = ListDataTable.Rows.Count-1; RowIndex >= 0; RowIndex--)
                {
                    if (!MyDORVOTRO_Tools.GetBooleanValue(ListDataTable.Rows[RowIndex]["HasResult"].ToString()))
                    {
                        ListDataTable.Rows[RowIndex].Delete();
                    }
                }
            }
        }
    }
}
