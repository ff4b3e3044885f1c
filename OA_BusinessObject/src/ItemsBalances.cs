/*
 * Builds a list of items with their stock balance, cost and unit cost as of a date, read from
 * either SQL Server or SQL Server Compact. ListFillData (or its wrapper GetDataTable) sets up the
 * queries, then ListRefresh has PreAction load the view's field list and the permitted cost
 * centres, builds the item and entry queries, and reads all three result sets in one
 * ReadDataFromDatabase call. FillBalancesByID then writes the summed entries into the item rows,
 * and LastBalanceAndRemoveZeroResults drops items and cost-centre columns without results. The
 * number of cost-centre rows in WorkingDataTableForPreList[1] decides the column layout that all
 * three later steps must agree on.
 */
using GalmeBex;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace OA_BusinessObject
{
    /// <summary>
    /// Exposes the class to COM clients as well as to .NET callers.
    /// </summary>
    [ComVisible(true)]
    public class ItemsBalances
    {
        /// <summary>
        /// Shared helper used for every query, value conversion and lookup here; its ErrorNumber,
        /// ErrorDescription and ErrorCommand are read after a failed call to report the error.
        /// </summary>
        private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
        /// <summary>
        /// Set by ListFillData; ListRefresh and PreAction read it, so ListFillData must run before
        /// ListRefresh is called on its own.
        /// </summary>
        private DataBase ActiveDatabase;
        private bool IsExternalDBTransaction;
        /// <summary>
        /// Set by PreAction to the number of view fields plus one, so callers can tell the view's
        /// own columns from the result columns appended after them.
        /// </summary>
        public int BaseTableColumnsCount;
        /// <summary>
        /// Three query slots filled by ListFillData and ListRefresh: [0] the item list, [1] entry
        /// sums per item and cost centre, [2] the item stock unit rates.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList; //used to call MyDORVOTRO_Tools.ReadDataFromDatabase
        /// <summary>
        /// Receives the three result tables, in the same order as the slots of
        /// MySaveDataToDatabaseForList.
        /// </summary>
        private System.Data.DataTable[] WorkingDataTableForList;
        /// <summary>
        /// Two query slots built by PreAction: [0] the view's field definitions, [1] the permitted
        /// cost centres.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForPreList; //used to call MyDORVOTRO_Tools.ReadDataFromDatabase
        /// <summary>
        /// [1] holds the cost centres, sorted by [Level]; its row count picks single or
        /// per-cost-centre columns.
        /// </summary>
        private System.Data.DataTable[] WorkingDataTableForPreList;


        private DataTable Entries = new DataTable();
        /// <summary>
        /// Entry sums, one row per item and cost centre, ordered by item then cost centre.
        /// </summary>
        public DataTable EntriesForBalance = new DataTable();
        public DataTable EntriesByParent = new DataTable();
        /// <summary>
        /// Copy of the cost centre table loaded by PreAction.
        /// </summary>
        public DataTable CostCentre = new DataTable();
        /// <summary>
        /// Unit rates per item, ordered by item and then related unit, which the forward scan in
        /// FillBalancesByID relies on.
        /// </summary>
        public DataTable ItemStockUnits = new DataTable();

        public string ViewName = "ViewOA_Items";
        public string TableName = "OA_Items";
        public string IDFieldName = "OA_ItemsID";

        /// <summary>
        /// Both adapters are passed by ref to ReadDataFromDatabase, so the reader can assign them
        /// and reuse them on later calls.
        /// </summary>
        private SqlDataAdapter DBSqlDataAdapter = null;
        private SqlCeDataAdapter DBCeSqlCeDataAdapter = null;


        /// <summary>
        /// Returns a new table filled by ListFillData, always checking the start date, with the
        /// structure taken from pDPCC.
        /// </summary>
        public DataTable GetDataTable(DataBase pActiveDataBase, DPCC pDPCC,
            int SELECT_TOP_RecordsCount = 0,
            string Filter_String = "",
            string SORT_String = "",
            bool ShowResultsInSaleUnit = false)
        {
            DataTable TempDataTable = new DataTable();
            ListFillData(pActiveDataBase, ref TempDataTable, pDPCC.Structure, SELECT_TOP_RecordsCount, Filter_String, SORT_String, false, ShowResultsInSaleUnit);
            return TempDataTable;
        }


        public bool ListFillData(DataBase pActiveDatabase, ref DataTable ListDataTable, GalmeBex.DPCCstruct pDPCCstruct,
            int SELECT_TOP_RecordsCount = 0,
            string Filter_String = "",
            string SORT_String = "",
            bool IgnoreCheckStartDate = false,
            bool ShowResultsInSaleUnit = false)
        {
            // Each call rebuilds both slot arrays, so the query settings of an earlier list are
            // discarded.
            ActiveDatabase = pActiveDatabase;
            MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[3];
            WorkingDataTableForList = new System.Data.DataTable[3];

            // TableName, WHERE and ORDER BY set here are overwritten by ListRefresh for slot 0,
            // except TableName, ID field and TOP count.
            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

            // SQL Server Compact has no views, so the view's stored declaration is read from
            // [OA_Views] and inlined as a derived table named after the view.
            if (ActiveDatabase.isDBCompactEdition)
            {
                string FromView = "";
                // Line breaks are collapsed into spaces before the declaration is spliced into the
                // single-line SQL.
                FromView = MyDORVOTRO_Tools.GetValue("[ViewDeclaration]", "[OA_Views]", " [ViewName] =N'" + ViewName + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans).Replace("\n", " ");
                // Limits the unit rates to items that pass the same filter as the list, sorted so
                // FillBalancesByID can scan them in one forward pass.
                MySaveDataToDatabaseForList[2].SQL_SELECT_String = "SELECT [OA_ItemsID],[RelatedOA_StockUnitsID],[StockRegisterRate] "
                    + " FROM [OA_ItemStockUnits] WHERE [OA_ItemsID] IN (SELECT [OA_ItemsID] FROM ("
                    + FromView + ") AS " + ViewName + (Filter_String == "" ? "" : " " + MyDORVOTRO_Tools.GlueWHERE(Filter_String)) + ") ORDER BY [OA_ItemsID],[RelatedOA_StockUnitsID]";
            }
            else
            {
                MySaveDataToDatabaseForList[2].SQL_SELECT_String = "SELECT [OA_ItemsID],[RelatedOA_StockUnitsID],[StockRegisterRate] "
                    + " FROM [OA_ItemStockUnits] WHERE [OA_ItemsID] IN (SELECT [OA_ItemsID] FROM "
                    + ViewName + (Filter_String == "" ? "" : " " + MyDORVOTRO_Tools.GlueWHERE(Filter_String)) + ") ORDER BY [OA_ItemsID],[RelatedOA_StockUnitsID]";
            }

            // Filter and sort are passed on as well because ListRefresh builds the list and entry
            // queries from them again.
            return ListRefresh(ref ListDataTable, Filter_String, SORT_String, pDPCCstruct, IgnoreCheckStartDate, ShowResultsInSaleUnit);
        }




        /// <summary>
        /// Needs the slot arrays and ActiveDatabase that ListFillData sets. Returns false when the
        /// field or cost centre read fails, or when the data read fails; in that case ListDataTable
        /// gets an empty table if one could be read.
        /// </summary>
        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String, GalmeBex.DPCCstruct pDPCCstruct,
            bool IgnoreCheckStartDate = false,
            bool ShowResultsInSaleUnit = false)
        {
            // PreAction must run first: the list query and the per-cost-centre columns are built
            // from the tables it loads.
            if (!PreAction(pDPCCstruct))
            {
                return false;
            }

            // Wraps the view SQL with the extra result columns in a derived table, so the
            // permission WHERE and ORDER BY apply to it by the view's name.
            MySaveDataToDatabaseForList[0].SQL_SELECT_String = "SELECT * FROM(" + InsertResultFieldsIntoItemsView(pDPCCstruct) + ") AS [" + ViewName + "] ";
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;
            // The filter goes through GetViewPermission, which may add permission conditions to
            // it.
            MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String, -1);

            // The entries query carries its own WHERE, GROUP BY and ORDER BY in the SQL string.
            MySaveDataToDatabaseForList[1].SQL_SELECT_String = ConstrucesEntriesSELECTForBalances(pDPCCstruct, Filter_String, ShowResultsInSaleUnit);


            if (!IgnoreCheckStartDate)
            {
                Tools MyTools = new Tools();
                // When the date fails CheckStartDate, an error is logged and the list query gets
                // an always-false condition; the entry and unit queries still run and the method
                // still returns true.
                if (!MyTools.CheckStartDate(ActiveDatabase, pDPCCstruct.Date))
                {
                    ActiveDatabase.ErrorAdd(51124, "", "<T>Date</T> <d>" + pDPCCstruct.Date + "</d>\n<T>Start date</T> <d>" + MyTools.GetStartDate(ActiveDatabase) + "</d>",
                        MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                        Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                        this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting");
                    // 1=2 keeps the column schema of the result while returning no rows.
                    MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                }
            }

            // Without the managerial accounting licence the list is emptied in the same way, and
            // true is still returned.
            if (ActiveDatabase.LicenseManagerialAccounting == 0)
            {
                ActiveDatabase.ErrorAdd(51214, "", "You can not use this object.", "",
                    ErrorTypeENUM.ErrorType_Error,
                    Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                    this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting");
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }

            // Reads all three slots in one call; -1 is passed the same way as in PreAction.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList,
                ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans,
                ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans,
                ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                    ErrorTypeENUM.ErrorType_Error,
                    Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                    this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting");
                // On failure the list query is run again with no rows and no ordering, only to
                // give the caller a table with the right columns.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList,
                    ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans,
                     ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans,
                   ActiveDatabase.CommandTimeout);

                // Slot 0 may still be unset if the second read also fails; the exception is
                // swallowed so the method can return false.
                try
                {
                    ListDataTable = WorkingDataTableForList[0];
                }
                catch
                {
                }

                return false;
            }

            // Fixed slot order: 0 items, 1 entry sums, 2 unit rates.
            ListDataTable = WorkingDataTableForList[0];
            EntriesForBalance = WorkingDataTableForList[1];
            ItemStockUnits = WorkingDataTableForList[2];

            // Balances must be filled before the zero-result pass, because that pass reads the
            // HasResult and per-cost-centre values written here.
            FillBalancesByID(ref ListDataTable, pDPCCstruct, ShowResultsInSaleUnit);
            LastBalanceAndRemoveZeroResults(ref ListDataTable, pDPCCstruct);
            // Commits the Delete calls of LastBalanceAndRemoveZeroResults, so deleted rows leave
            // the table now.
            ListDataTable.AcceptChanges();

            return true;
        }

        /// <summary>
        /// Loads the view field list and the permitted cost centres; on failure rolls back the
        /// transaction and returns false.
        /// </summary>
        private bool PreAction(GalmeBex.DPCCstruct pDPCCstruct)
        {
            MySaveDataToDatabaseForPreList = new DORVOTRO_Tools.SaveDataToDatabasestruct[2];
            WorkingDataTableForPreList = new System.Data.DataTable[2];

            MySaveDataToDatabaseForPreList[0].TableName = "OA_ViewFields";
            MySaveDataToDatabaseForPreList[0].ID_FieldName = "OA_ViewFieldsID";
            // Selects the field definitions of the view named in ViewName, in display order.
            MySaveDataToDatabaseForPreList[0].WHERE_String = "WHERE OA_ViewsID IN (SELECT [OA_ViewsID] FROM [OA_Views] WHERE [ViewName] =N'" + ViewName + "')";
            MySaveDataToDatabaseForPreList[0].ORDERBY_String = "[SequenceNumber]";

            MySaveDataToDatabaseForPreList[1].SQL_SELECT_String = "SELECT [Name],[OA_CostCentreID] FROM [OA_CostCentre]";
            // With CostCentreIDs set, only those cost centres are read; otherwise all that
            // GetViewPermission lets through.
            MySaveDataToDatabaseForPreList[1].WHERE_String = ActiveDatabase.GetViewPermission("OA_CostCentre", pDPCCstruct.CostCentreIDs != "" ? "[OA_CostCentreID] IN(" + pDPCCstruct.CostCentreIDs + ")" : "");
            MySaveDataToDatabaseForPreList[1].ORDERBY_String = "[Level]";


            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForPreList, WorkingDataTableForPreList,
                ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans,
                ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans,
                ActiveDatabase.CommandTimeout))
            {
                // IsExternalDBTransaction is never set in this class, so its default false is
                // passed.
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                    ErrorTypeENUM.ErrorType_Error,
                    Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                    this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting");
                return false;
            }

            // The same rows stay in WorkingDataTableForPreList[1], which later steps read
            // directly.
            CostCentre = WorkingDataTableForPreList[1];
            BaseTableColumnsCount = WorkingDataTableForPreList[0].Rows.Count + 1; //+1 for the extra field HasResult we iserted
            return true;
        }



        /// <summary>
        /// Appends a HasResult column and the Stock, Cost and Unit cost result columns to the
        /// view's own fields, using existing [OA_Items] columns under new aliases so each result
        /// column gets a matching type; FillBalancesByID overwrites or adds to their values.
        /// </summary>
        private string InsertResultFieldsIntoItemsView(GalmeBex.DPCCstruct pDPCCstruct)
        {
            string separateField = ",[" + TableName + "].[FieldBoolean] AS [HasResult]";
            string newEndField = "";

            // Column names are built from cost centre names, so FillBalancesByID and
            // LastBalanceAndRemoveZeroResults must build the same strings. For centres "North" and
            // "South": Stock North, Cost North, Unit cost North, Stock South, Cost South, Unit
            // cost South, then Stock, Cost, Unit cost.
            if (WorkingDataTableForPreList[1].Rows.Count > 1) //We have more CostCentre
            {
                for (int i = 0; i < WorkingDataTableForPreList[1].Rows.Count; i++)
                {
                    newEndField = WorkingDataTableForPreList[1].Rows[i]["Name"].ToString();
                    separateField += ",[" + TableName + "].[FieldDouble] AS [Stock " + newEndField + "]";
                    separateField += ",[" + TableName + "].[FieldDouble] AS [Cost " + newEndField + "]";
                    separateField += ",[" + TableName + "].[FieldDouble] AS [Unit cost " + newEndField + "]";
                }
                //...and the totals
                separateField += ",[" + TableName + "].[FieldDouble] AS [Stock]";
                separateField += ",[" + TableName + "].[FieldDouble] AS [Cost]";
                separateField += ",[" + TableName + "].[FieldDouble] AS [Unit cost]";
            }
            else
            {
                //We have only one CostCentre, just fill the aggregate fields
                separateField += ",[" + TableName + "].[FieldDouble] AS [Stock]";
                separateField += ",[" + TableName + "].[FieldDouble] AS [Cost]";
                separateField += ",[" + TableName + "].[FieldDouble] AS [Unit cost]";
            }

            // The SQL returned here becomes the derived table in ListRefresh's list query.
            return MyDORVOTRO_Tools.ConstructSQLForView(TableName, IDFieldName, WorkingDataTableForPreList[0], ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, separateField);
        }




        /// <summary>
        /// Builds one SUM row per item and cost centre for all entries up to the end of the
        /// requested date.
        /// </summary>
        private string ConstrucesEntriesSELECTForBalances(GalmeBex.DPCCstruct pDPCCstruct, string Filter, bool ShowResultsInSaleUnit)
        {
            // Quantity is summed only in sale-unit mode, the only case in which FillBalancesByID
            // reads it.
            string FieldNames = "SELECT SUM([E].[Stock]) AS [Stock]," + (!ShowResultsInSaleUnit ? "" : "SUM([E].[Quantity]) AS [Quantity],");

            // CurrenciesIDs picks the amount column: "-1" sums Equivalent2, "0" sums Equivalent,
            // any other value sums Amount and also filters by currency in ConstructEntriesWHERE.
            if (pDPCCstruct.CurrenciesIDs == "-1")
            {
                FieldNames += "SUM(E.Equivalent2) AS Amount,";
            }
            else if (pDPCCstruct.CurrenciesIDs == "0")
            {
                FieldNames += "SUM(E.Equivalent) AS Amount,";
            }
            else
            {
                FieldNames += "SUM(E.Amount) AS Amount,";
            }

            FieldNames += "[A].[OA_ItemsID] AS [OA_ItemsID],[E].[OA_CostCentreID] AS [OA_CostCentreID] FROM [OA_Accounts] AS [A] RIGHT JOIN ([OA_Transactions] AS [T] RIGHT JOIN [OA_Entries] AS [E] ON [T].[OA_TransactionsID] = [E].[OA_TransactionsID]) ON [A].[OA_AccountsID] = [E].[OA_AccountsID]";

            // On SQL Server Compact the entries are not restricted by the item filter; sums for
            // items missing from the list are skipped in FillBalancesByID.
            if (ActiveDatabase.isDBCompactEdition)
            {
                FieldNames += " WHERE ";
            }
            else
            {
                if (Filter == "")
                {
                    FieldNames += " WHERE ";
                }
                else
                {
                    // Uses the same filter as the list, so only entries of listed items are
                    // summed.
                    FieldNames += " WHERE [A].[OA_ItemsID] IN (SELECT [OA_ItemsID] FROM [ViewOA_Items] " + MyDORVOTRO_Tools.GlueWHERE(Filter) + ") AND ";
                }
            }

            FieldNames += ConstructEntriesWHERE(pDPCCstruct);
            // GROUP BY gives at most one row per item and cost centre pair, so FillBalancesByID
            // can assign per-centre values instead of adding them.
            FieldNames += " GROUP BY [A].[OA_ItemsID],[E].[OA_CostCentreID]";
            // This order is what FillBalancesByID depends on for its item lookup and its forward
            // scan of the unit rates.
            FieldNames += " ORDER BY [A].[OA_ItemsID],[E].[OA_CostCentreID]";

            return FieldNames;
        }

        /// <summary>
        /// Returns conditions without a leading WHERE or AND; the caller supplies the WHERE.
        /// </summary>
        private string ConstructEntriesWHERE(GalmeBex.DPCCstruct pDPCCstruct)
        {
            string WHEREString = "";

            // Keeps rows whose transaction has Delay 0 and whose account is tied to an item.
            WHEREString = WHEREString + " [T].[Delay]=0 AND [A].[OA_ItemsID]>0";
            // Compares with the start of the next day, so every transaction on the requested date
            // is included whatever its time.
            WHEREString = WHEREString + " AND [T].[TransactionDate]<" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.Date.Date.AddDays(1), ActiveDatabase.isDBCompactEdition);
            // "0" and "-1" choose an equivalent column instead of filtering, so they add no
            // currency condition.
            if (MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CurrenciesIDs) != "" && pDPCCstruct.CurrenciesIDs != "0" && pDPCCstruct.CurrenciesIDs != "-1")
            {
                WHEREString = WHEREString + " AND [E].[OA_CurrenciesID] IN (" + pDPCCstruct.CurrenciesIDs + ")";
            }
            if (MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostCentreIDs) != "")
            {
                WHEREString = WHEREString + " AND [E].[OA_CostCentreID] IN (" + pDPCCstruct.CostCentreIDs + ")";
            }
            if (MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostUnitIDs) != "")
            {
                WHEREString = WHEREString + " AND [E].[OA_CostUnitID] IN (" + pDPCCstruct.CostUnitIDs + ")";
            }
            return WHEREString;
        }




        /// <summary>
        /// Walks the entry sums in order and writes stock, cost and unit cost into the matching
        /// item rows, converting to sale units when asked.
        /// </summary>
        private void FillBalancesByID(ref DataTable ListDataTable, GalmeBex.DPCCstruct pDPCCstruct, bool ShowResultsInSaleUnit)
        {
            // The sorted row array is needed for the binary search; its rows are the table's rows,
            // so writes through it change ListDataTable.
            DataRow[] ItemRows = ListDataTable.Select("", "[OA_ItemsID]");
            int Current_OA_ItemsID = 0;
            // Passed to GetCostCentreName to compare against the current cost centre ID.
            string Prev_OA_CostCentreID = "0";
            int lOA_ItemsID = 0;
            string CostCentreName = "";
            int ItemRows_Index = 0;

            //To find RelatedOA_StockUnitsID
            int ItemStockUnits_SectionStart = 0;
            // -1 after a failed lookup makes the later entries of the same item skip the update
            // block too.
            int FindItemRow_Result = -1;



            //We suppose that Entries is ordered by [OA_ItemsID] first
            for (int i = 0; i < EntriesForBalance.Rows.Count; i++)
            {
                // Example: entries (item 5, centre 1), (5, 2), (7, 1) look up item 5 once, reuse
                // its row for the second entry, then look up item 7.
                lOA_ItemsID = MyDORVOTRO_Tools.GetIntValue(EntriesForBalance.Rows[i]["OA_ItemsID"].ToString());
                // An empty name means no per-centre columns are written for this entry; only the
                // totals change.
                CostCentreName = GetCostCentreName(EntriesForBalance.Rows[i]["OA_CostCentreID"].ToString(), ref Prev_OA_CostCentreID);

                // The lookup runs only when the item ID changes, which depends on the entries
                // being sorted by item.
                if (Current_OA_ItemsID != lOA_ItemsID)
                {
                    Current_OA_ItemsID = lOA_ItemsID;
                    FindItemRow_Result = MyDORVOTRO_Tools.FindIDInDataTable(ItemRows, "OA_ItemsID", lOA_ItemsID, ref ItemRows_Index); //Using binary search
                    if (FindItemRow_Result > -1)
                    {
                        // Keeps the found position as the start hint for the next search.
                        ItemRows_Index = FindItemRow_Result;
                    }
                    else
                        continue;
                }


                // An item not found in the list skips its entries through the continue above on
                // its first row and through this check on the rest.
                if (FindItemRow_Result != -1)
                {
                    double qua = MyDORVOTRO_Tools.GetDoubleValue(EntriesForBalance.Rows[i]["Stock"].ToString());
                    double amo = MyDORVOTRO_Tools.GetDoubleValue(EntriesForBalance.Rows[i]["Amount"].ToString());

                    //In the results list Unit we are always working with StockRegisterUnit.
                    //So it is necessary to convert the result (from stock register unit to sell unit) only in the case that we have requested to see values in sell unit instead of stock register unit
                    if (ShowResultsInSaleUnit && ItemRows[ItemRows_Index]["OA_StockUnitsID_SaleUnit"].ToString() != "")
                    {
                        //Does the item have a double registration unit?
                        if (MyDORVOTRO_Tools.GetBooleanValue(ItemRows[ItemRows_Index]["Has a double registration unit"].ToString()))
                        {
                            //Then find the quantity in sale unit, in the Entries table for balance
                            qua = MyDORVOTRO_Tools.GetDoubleValue(EntriesForBalance.Rows[i]["Quantity"].ToString());
                            //And assign OA_StockUnitsID_SaleUnit to OA_StockUnitsID and the corresponding UnitName to Unit, so that we show items balances in sale units
                            ItemRows[ItemRows_Index]["OA_StockUnitsID"] = ItemRows[ItemRows_Index]["OA_StockUnitsID_SaleUnit"];
                            // Quantity summed in the sale unit is used as it stands, and the row's
                            // unit columns switch to the sale unit.
                            ItemRows[ItemRows_Index]["Unit"] = ItemRows[ItemRows_Index]["Sale unit"];
                        }
                        else
                        {
                            //Find quantity register unit (in which is based stock register unit) of the item in the ItemStockUnits table
                            for (int k = ItemStockUnits_SectionStart; k < ItemStockUnits.Rows.Count; k++)
                            {
                                // ItemStockUnits_SectionStart only moves forward, because entries
                                // and unit rates are both sorted by item; the scan for the next
                                // item resumes where this one stopped.
                                ItemStockUnits_SectionStart = k;
                                if (lOA_ItemsID == MyDORVOTRO_Tools.GetIntValue(ItemStockUnits.Rows[k]["OA_ItemsID"].ToString()))
                                {
                                    // Only the rate row of the item's sale unit is used.
                                    if (ItemRows[ItemRows_Index]["OA_StockUnitsID_SaleUnit"].ToString() == ItemStockUnits.Rows[k]["RelatedOA_StockUnitsID"].ToString())
                                    {
                                        //Convert the result (from stock register unit to sell unit) only in the case that we have requested to see values in sell unit and
                                        // the item has a sell unit different than stock register unit
                                        Double qurr = MyDORVOTRO_Tools.GetDoubleValue(ItemStockUnits.Rows[k]["StockRegisterRate"].ToString());
                                        // A zero rate leaves the quantity in the stock register
                                        // unit, but the unit columns still switch to the sale
                                        // unit.
                                        if (qurr != 0)
                                        {
                                            // Example: 24 in stock register units with a
                                            // StockRegisterRate of 12 becomes 2 in sale units.
                                            qua = qua / qurr;
                                        }
                                        //And assign OA_StockUnitsID_SaleUnit to OA_StockUnitsID and the corresponding UnitName to Unit, so that we show items balances in sale units
                                        ItemRows[ItemRows_Index]["OA_StockUnitsID"] = ItemRows[ItemRows_Index]["OA_StockUnitsID_SaleUnit"];
                                        ItemRows[ItemRows_Index]["Unit"] = ItemRows[ItemRows_Index]["Sale unit"];
                                        break;
                                    }
                                }
                                else
                                    if (lOA_ItemsID < MyDORVOTRO_Tools.GetIntValue(ItemStockUnits.Rows[k]["OA_ItemsID"].ToString()))
                                    {
                                        // Unit rate rows have passed this item's ID, so it has no
                                        // rate row for its sale unit.
                                        break;
                                    }
                            }
                        }
                    }
                    // Items without a sale unit get the stock unit copied into the sale unit
                    // columns; this runs only for items that have entries.
                    if (ItemRows[ItemRows_Index]["OA_StockUnitsID_SaleUnit"].ToString().Trim() == "")
                    {
                        ItemRows[ItemRows_Index]["OA_StockUnitsID_SaleUnit"] = ItemRows[ItemRows_Index]["OA_StockUnitsID"];
                        ItemRows[ItemRows_Index]["Sale unit"] = ItemRows[ItemRows_Index]["Unit"];
                    }

                    if (WorkingDataTableForPreList[1].Rows.Count > 1) //We have more CostCentre
                    {
                        // False when the name is empty or when the entry's cost centre is not
                        // among the loaded ones; then only the totals are updated.
                        bool HasCostCentreColumns = ListDataTable.Columns.Contains("Stock " + CostCentreName);
                        if (HasCostCentreColumns)
                            ItemRows[ItemRows_Index]["Stock " + CostCentreName] = qua;
                        // Totals add up across the item's cost centre rows, while the per-centre
                        // columns are assigned once per centre.
                        ItemRows[ItemRows_Index]["Stock"] = MyDORVOTRO_Tools.GetDoubleValue(ItemRows[ItemRows_Index]["Stock"].ToString()) + qua;
                        if (HasCostCentreColumns)
                            ItemRows[ItemRows_Index]["Cost " + CostCentreName] = amo;
                        ItemRows[ItemRows_Index]["Cost"] = MyDORVOTRO_Tools.GetDoubleValue(ItemRows[ItemRows_Index]["Cost"].ToString()) + amo;
                        if (qua != 0 && HasCostCentreColumns)
                        {
                            // Example: a centre with stock 10 and cost 50 gets unit cost 5; a zero
                            // stock leaves the centre's unit cost as read.
                            ItemRows[ItemRows_Index]["Unit cost " + CostCentreName] = amo / qua;
                        }
                        if (MyDORVOTRO_Tools.GetDoubleValue(ItemRows[ItemRows_Index]["Stock"].ToString()) != 0)
                        {
                            // Recomputed after each centre from the running totals: centres with
                            // stock 10 and cost 50 and with stock 5 and cost 40 give 15, 90 and a
                            // unit cost of 6.
                            ItemRows[ItemRows_Index]["Unit cost"] = MyDORVOTRO_Tools.GetDoubleValue(ItemRows[ItemRows_Index]["Cost"].ToString()) / MyDORVOTRO_Tools.GetDoubleValue(ItemRows[ItemRows_Index]["Stock"].ToString());
                        }

                        // HasResult depends on quantity only; an entry with cost but zero stock
                        // does not mark the item.
                        if (qua != 0)
                        {
                            ItemRows[ItemRows_Index]["HasResult"] = true;
                        }


                    }
                    else
                    {
                        //We have only one CostCentre, just fill the aggregate fields
                        ItemRows[ItemRows_Index]["Stock"] = qua;
                        // With a single cost centre the values are assigned, not added; each entry
                        // row for the item overwrites the values of the one before.
                        ItemRows[ItemRows_Index]["Cost"] = amo;
                        if (MyDORVOTRO_Tools.GetDoubleValue(ItemRows[ItemRows_Index]["Stock"].ToString()) != 0)
                        {
                            ItemRows[ItemRows_Index]["Unit cost"] = MyDORVOTRO_Tools.GetDoubleValue(ItemRows[ItemRows_Index]["Cost"].ToString()) / MyDORVOTRO_Tools.GetDoubleValue(ItemRows[ItemRows_Index]["Stock"].ToString());
                        }

                        if (qua != 0)
                        {
                            ItemRows[ItemRows_Index]["HasResult"] = true;
                        }
                    }
                }
            }

            // Also accepts the unit column changes made above, so they are not seen as pending
            // edits.
            ListDataTable.AcceptChanges();
        }

        /// <summary>
        /// Looks up the name for a cost centre ID. Returns empty when the ID equals
        /// lPrevOA_CostCentreID or is not found; this method never changes that ref value, so with
        /// "0" passed in only an ID of "0" takes the first path.
        /// </summary>
        private string GetCostCentreName(string lOA_CostCentreID, ref string lPrevOA_CostCentreID)
        {
            if (lOA_CostCentreID != lPrevOA_CostCentreID)
            {
                int i = MyDORVOTRO_Tools.FindInDataTable(WorkingDataTableForPreList[1], "OA_CostCentreID", lOA_CostCentreID, 0);
                if (i > -1)
                {
                    return WorkingDataTableForPreList[1].Rows[i]["Name"].ToString();
                }
            }

            // Reached both for an unknown ID and for one equal to the previous ID.
            return "";
        }

        /// <summary>
        /// Deletes item rows without results and, with more than one cost centre, removes the three
        /// columns of each cost centre that has no stock or cost in any remaining row; both steps
        /// run only when ShowZeroResults is false.
        /// </summary>
        private void LastBalanceAndRemoveZeroResults(ref DataTable ListDataTable, GalmeBex.DPCCstruct pDPCCstruct)
        {
            //Remove unrequired rows
            if (!pDPCCstruct.ShowZeroResults)
            {
                // Delete only marks rows until AcceptChanges in ListRefresh, so Rows.Count stays
                // the same during this loop.
                for (int i = ListDataTable.Rows.Count - 1; i >= 0; i--)
                {
                    // Rows never touched by FillBalancesByID keep the HasResult value read from
                    // the database.
                    if (!MyDORVOTRO_Tools.GetBooleanValue(ListDataTable.Rows[i]["HasResult"].ToString()))
                    {
                        ListDataTable.Rows[i].Delete();
                    }
                }
            }

            //Remove zero columns of cost centers
            if (WorkingDataTableForPreList[1].Rows.Count == 1)
                return;
            // A single cost centre has no per-centre columns, hence the return above; with zero
            // cost centres this loop does not run.
            if (!pDPCCstruct.ShowZeroResults)
            {
                for (int k = WorkingDataTableForPreList[1].Rows.Count - 1; k >= 0; k--)
                {
                    string CostCentreName = WorkingDataTableForPreList[1].Rows[k]["Name"].ToString();
                    bool HasResult = false;
                    DataRow Source;
                    for (int i = ListDataTable.Rows.Count - 1; i >= 0; i--)
                    {
                        // Reading fields of a row marked Deleted throws, so those rows are
                        // skipped.
                        if (ListDataTable.Rows[i].RowState != DataRowState.Deleted)
                        {
                            Source = ListDataTable.Rows[i];
                            // A centre is kept if any remaining row has a nonzero stock or cost
                            // for it.
                            if (MyDORVOTRO_Tools.GetDoubleValue(Source["Stock " + CostCentreName].ToString()) != 0 || MyDORVOTRO_Tools.GetDoubleValue(Source["Cost " + CostCentreName].ToString()) != 0)
                            {
                                HasResult = true;
                                break;
                            }
                        }
                    }

                    if (!HasResult)
                    {
                        // Removes the same three names that InsertResultFieldsIntoItemsView
                        // created for this cost centre.
                        ListDataTable.Columns.Remove("Stock " + CostCentreName);
                        ListDataTable.Columns.Remove("Cost " + CostCentreName);
                        ListDataTable.Columns.Remove("Unit cost " + CostCentreName);
                    }
                }
            }

        }

    }
}
