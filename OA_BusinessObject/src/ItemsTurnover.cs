/*
 * Builds a per-item stock turnover report for a date range. Item rows come from an SQL wrapper
 * around the items view that adds result columns, and the totals come from separate grouped entry
 * queries. ListFillData prepares seven query slots and hands off to ListRefresh, which first runs
 * PreAction to load the view's field definitions and resolve transaction type IDs, then builds
 * every query, reads them in one call and merges the results into the item rows. The merge keeps
 * one forward-moving cursor per result table, so every query is ordered by OA_ItemsID like the
 * item rows. Rows with no data found are dropped unless ShowZeroResults is set, and failures go
 * into the ActiveDatabase error list with a false return.
 */
using System;
using System.Runtime.InteropServices;
using System.Data;
using System.Data.SqlClient;
using GalmeBex;

namespace OA_BusinessObject
{
    /// <summary>
    /// Makes the class visible to COM callers as well as .NET ones, so its public fields and
    /// methods form the outside surface.
    /// </summary>
    [ComVisible(true)]
    public class ItemsTurnover
    {
        /// <summary>
        /// Wraps ListFillData for callers holding a DPCC object and passes only its Structure. The
        /// bool result is ignored, so on failure the caller gets either the freshly created empty
        /// table or the empty result of the fallback read, and has to look at the ActiveDatabase
        /// error list to tell these apart from a real empty report.
        /// </summary>
        public System.Data.DataTable GetDataTable(DataBase pActiveDataBase, DPCC pDPCC, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            // A new table is created on each call, so results from earlier calls are never reused
            // here.
            System.Data.DataTable ListDataTable = new System.Data.DataTable();

            // ListDataTable goes by reference because ListRefresh replaces it with the table
            // produced by the read rather than filling this instance.
            ListFillData(pActiveDataBase,ref ListDataTable, pDPCC.Structure,SELECT_TOP_RecordsCount, Filter_String, SORT_String);

            return ListDataTable;
        }


        /// <summary>
        /// Shared helper for every read, SQL fragment and value conversion. After a failed
        /// ReadDataFromDatabase, its ErrorNumber, ErrorDescription and ErrorCommand are what gets
        /// copied into the database error list.
        /// </summary>
        private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();

        /// <summary>
        /// Count of managerial entries whose item differs from the item of the linked account, or
        /// whose account has no item, read from query slot 6. It is only overwritten when that
        /// query returns a row, so otherwise it keeps its value from the previous refresh.
        /// </summary>
        public int ItemsInconsistencyInEntries = 0;

        /// <summary>
        /// Set by ListFillData and used by PreAction, ListRefresh and every SQL builder, so
        /// ListFillData has to run before any of them.
        /// </summary>
        private DataBase ActiveDatabase;
        /// <summary>
        /// Passed to DB_RollbackTransaction in PreAction; nothing in this class assigns it, so it
        /// holds its default false.
        /// </summary>
        private Boolean IsExternalDBTransaction;
        /// <summary>
        /// Seven query slots for ListRefresh: 0 item rows, 1 start totals, 2 plus turnover, 3 minus
        /// turnover, 4 end totals, 5 managerial entries, 6 inconsistency count.
        /// WorkingDataTableForList receives the result tables at the same indexes.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private System.Data.DataTable[] WorkingDataTableForList;
        /// <summary>
        /// Two query slots for PreAction: 0 the field definitions of ViewName, 1 all transaction
        /// types with their GUIDs.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForPreList;
        private System.Data.DataTable[] WorkingDataTableForPreList;
        /// <summary>
        /// Both adapters are passed by reference into every ReadDataFromDatabase call, so one pair
        /// is shared by the PreAction read and the main read.
        /// </summary>
        private System.Data.SqlClient.SqlDataAdapter DBSqlDataAdapter;
        private System.Data.SqlServerCe.SqlCeDataAdapter DBCeSqlCeDataAdapter;

        /// <summary>
        /// ViewName names the view whose field list and permission filter are used. TableName and
        /// IDFieldName name the base table the item SQL is built on and its key column.
        /// </summary>
        public string ViewName = "ViewOA_Items";
        public string TableName = "OA_Items";
        public string IDFieldName = "OA_ItemsID";
        private System.Data.DataTable Entries = new System.Data.DataTable();
        /// <summary>
        /// These five tables are replaced by the result tables of slots 1 to 5 after each
        /// successful read. The Fill methods read them through their own cursors.
        /// </summary>
        private System.Data.DataTable EntriesForStart = new System.Data.DataTable();
        private System.Data.DataTable EntriesForTurnoverPlus = new System.Data.DataTable();
        private System.Data.DataTable EntriesForTurnoverMinus = new System.Data.DataTable();
        private System.Data.DataTable EntriesForEnd = new System.Data.DataTable();
        private System.Data.DataTable ManagerialEntries = new System.Data.DataTable();
        public System.Data.DataTable EntriesByParent = new System.Data.DataTable();
        public System.Data.DataTable CostCentre = new System.Data.DataTable();
        /// <summary>
        /// Filled by PreAction from OA_TransactionTypes and scanned by DetectTransactionTypesID.
        /// </summary>
        public System.Data.DataTable TransactionTypesDT = new System.Data.DataTable();

        /// <summary>
        /// Database IDs of the transaction types, resolved from their GUIDs by
        /// DetectTransactionTypesID. They feed the IN lists of the SQL and pick the target columns
        /// in the Fill methods. A GUID missing from OA_TransactionTypes leaves its field unchanged,
        /// which is 0 on a new instance.
        /// </summary>
        int AcceptOperationsID = 0;
        int TransferOperationsID = 0;
        int SupplyOperationsID = 0;
        int WriteOffOperationsID = 0;
        int ReturnToSupplierOperationsID = 0;
        int ReturnFromCustomerOperationsID = 0;
        int ManufacturingsID = 0;

        /// <summary>
        /// Entry point that must run before ListRefresh: it stores the database, creates both
        /// seven-slot arrays and fills slot 0's table, key and row limit. ListRefresh replaces the
        /// ORDERBY_String and WHERE_String set here, so only TableName, ID_FieldName and
        /// SELECT_TOP_RecordsCount reach the read from this setup; Filter_String still arrives
        /// through the ListRefresh parameter.
        /// </summary>
        public bool ListFillData(DataBase pActiveDatabase, ref System.Data.DataTable ListDataTable, GalmeBex.DPCCstruct pDPCCstruct,  int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "", bool IgnoreCheckStartDate=false)
        {
            ActiveDatabase = pActiveDatabase;

            // Slots 1 to 6 later get only their SQL_SELECT_String, so their other struct fields
            // keep their default values.
            MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[7];

            // One result table per query slot, indexed the same way as
            // MySaveDataToDatabaseForList.
            WorkingDataTableForList = new System.Data.DataTable[7];

            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

            return ListRefresh(ref ListDataTable, Filter_String, SORT_String, pDPCCstruct, IgnoreCheckStartDate);
        }

        /// <summary>
        /// Rebuilds and rereads every query and recomputes all result columns. It needs
        /// ListFillData to have created the slot arrays and set ActiveDatabase. Only a PreAction
        /// failure or a failed main read return false; a refusal by the start-date or license check
        /// still returns true, with an empty item table and an error recorded.
        /// </summary>
        public bool ListRefresh(ref System.Data.DataTable ListDataTable, string Filter_String, string SORT_String,GalmeBex.DPCCstruct pDPCCstruct, bool IgnoreCheckStartDate=false)
        {
            // -------------------------------------------------------------------------
            // ADO preparation for items filter...
            if (PreAction(pDPCCstruct) == false)
            {
                // Without the transaction type IDs and view fields none of the queries below can
                // be built, so ListDataTable is left exactly as passed in.
                return false;
            }
            // -------------------------------------------------------------------------

            // -------------------------------------------------------------------------
            // for Items
            MySaveDataToDatabaseForList[0].SQL_SELECT_String = ""
                + "SELECT * FROM("
                   + InsertResultFieldsIntoItemsView(pDPCCstruct)
                + ") AS [" + ViewName + "] ";
            // The fill below walks the items in OA_ItemsID order; the refusals further down put
            // "1=2" in WHERE_String, so the filter and the order stay out of the SELECT text.
            MySaveDataToDatabaseForList[0].ORDERBY_String = "[" + ViewName + "].[OA_ItemsID]";
            // GetViewPermission turns the caller's filter into the WHERE text of the item query
            // for this view, replacing the WHERE_String set by ListFillData.
            MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String, -1);

            // -------------------------------------------------------------------------
            // for Entries
            MySaveDataToDatabaseForList[1].SQL_SELECT_String = ConstrucesEntriesSELECTForTurnover(pDPCCstruct, true, false, false, false, Filter_String);

            // Slots 2 to 4 reuse the slot 1 builder with a different single flag: plus turnover in
            // the range, minus turnover in the range, and totals before the range end. The slot
            // numbers must match the assignments made after the read.
            MySaveDataToDatabaseForList[2].SQL_SELECT_String = ConstrucesEntriesSELECTForTurnover(pDPCCstruct, false, true, false, false, Filter_String);

            // Minus turnover uses the mirrored sign rule of ConstructEntriesWHERE, so no entry is
            // counted in both slot 2 and slot 3.
            MySaveDataToDatabaseForList[3].SQL_SELECT_String = ConstrucesEntriesSELECTForTurnover(pDPCCstruct, false, false, true, false, Filter_String);

            // End totals cover everything before DiapazonEndDate, not only the range, so they are
            // cumulative balances.
            MySaveDataToDatabaseForList[4].SQL_SELECT_String = ConstrucesEntriesSELECTForTurnover(pDPCCstruct, false, false, false, true, Filter_String);

            // -------------------------------------------------------------------------
            // for ManagerialEntries
            MySaveDataToDatabaseForList[5].SQL_SELECT_String = ConstrucesManagerialEntriesSELECTForTurnover(pDPCCstruct, Filter_String);

            // -------------------------------------------------------------------------
            // for inconsistensy
            MySaveDataToDatabaseForList[6].SQL_SELECT_String = ""
                + "SELECT COUNT(*) "
                + "FROM "
                + "[OA_Transactions] AS [OA_Transactions1] "
                + "RIGHT JOIN  ("
                + "[OA_Accounts] AS [OA_Accounts1] "
                + "RIGHT JOIN  ("
                + "[OA_Items] AS [OA_Items1] "
                + "RIGHT JOIN ("
                + "[OA_Entries] AS [OA_Entries1] "
                + "RIGHT JOIN [OA_ManagerialEntries] ON [OA_Entries1].[OA_EntriesID]=[OA_ManagerialEntries].[OA_EntriesID]"
                + ")  ON [OA_Items1].[OA_ItemsID]=[OA_ManagerialEntries].[OA_ItemsID]"
                + ") ON [OA_Accounts1].[OA_AccountsID]=[OA_Entries1].[OA_AccountsID]"
                + ")  ON [OA_Transactions1].[OA_TransactionsID]=[OA_ManagerialEntries].[OA_TransactionsID] "
                + "WHERE [OA_Transactions1].[Delay]=0 AND [OA_Transactions1].[HasEntries]=1 AND [OA_Transactions1].[OA_TransactionTypesID] IN (" + this.AcceptOperationsID + "," + this.TransferOperationsID + "," + this.SupplyOperationsID + "," + this.WriteOffOperationsID + "," + this.ReturnToSupplierOperationsID + "," + this.ReturnFromCustomerOperationsID + " )"
                + "AND [OA_Items1].[ItemType]<2 "
                + "AND ([OA_ManagerialEntries].[OA_ItemsID]<>[OA_Accounts1].[OA_ItemsID] OR  [OA_Accounts1].[OA_ItemsID] IS NULL) ";

            // -------------------------------------------------------------------------
            // Check Start date
            if (!IgnoreCheckStartDate)
            {
                // Skipped when IgnoreCheckStartDate is true, for callers that accept a range
                // starting before the database start date.
                Tools MyTools = new Tools();
                if (!MyTools.CheckStartDate(ActiveDatabase, pDPCCstruct.DiapazonStartDate))
                {
                    // Error 51124 shows the requested pDPCCstruct.Date next to the value
                    // GetStartDate returns, each wrapped in the T and d tags the error text uses.
                    ActiveDatabase.ErrorAdd(51124, "", "<T>Date</T> <d>" + pDPCCstruct.Date + "</d>\n"
                                                      + "<T>Start date</T> <d>" + MyTools.GetStartDate(ActiveDatabase) + "</d>", MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
                    // Only the item query is emptied; the entry queries still run, and the merge
                    // then has no item rows to fill.
                    MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                }
            }

            // -------------------------------------------------------------------------
            // Check LicenseManagerialAccounting
            if (ActiveDatabase.LicenseManagerialAccounting == 0)
            {
                // A LicenseManagerialAccounting of 0 blocks the report the same way, with error
                // 51214 and an empty item query. This check runs even when the start-date check
                // already failed, so both errors can be recorded.
                ActiveDatabase.ErrorAdd(51214, "", "You can not use this object.", "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }

            // -------------------------------------------------------------------------
            // read DB
            if (MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout) == false)
            {
                // The failed read is logged with the helper's error details before the fallback
                // read below runs.
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);

                // The fallback keeps every slot but reads the item query with 1=2 and no ORDER BY.
                // Whatever it returns, the method reports false.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";

                // The result of this second read is not checked.
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

                // Any exception from taking slot 0 is swallowed, so the false return below is
                // always reached.
                try
                {
                    ListDataTable = WorkingDataTableForList[0];
                }
                catch
                {
                }

                return false;
            }

            // On success the slot results become the working tables in slot order; the Fill
            // methods read only these fields, never the arrays.
            ListDataTable = WorkingDataTableForList[0];
            EntriesForStart = WorkingDataTableForList[1];
            EntriesForTurnoverPlus = WorkingDataTableForList[2];
            EntriesForTurnoverMinus = WorkingDataTableForList[3];
            EntriesForEnd = WorkingDataTableForList[4];
            ManagerialEntries = WorkingDataTableForList[5];

            // Must come after the assignments above, because the Fill methods read the
            // working-table fields; it can also mark item rows as deleted.
            FillTurnoverByID(ref ListDataTable, pDPCCstruct);

            if (WorkingDataTableForList[6].Rows.Count > 0)
            {
                // GetIntValue converts the COUNT(*) value from its text form.
                ItemsInconsistencyInEntries = MyDORVOTRO_Tools.GetIntValue(WorkingDataTableForList[6].Rows[0][0].ToString());
            }

            // Commits the merge: values written by the Fill methods lose their modified state, and
            // rows marked by DR.Delete in FinalValues are removed from the table.
            ListDataTable.AcceptChanges();
            return true;
        }

        /// <summary>
        /// Maps each row of TransactionTypesDT to one of the seven ID fields by an exact,
        /// case-sensitive comparison of its GUID text. Rows with other GUIDs are ignored, and a
        /// later row with the same GUID overwrites an earlier one.
        /// </summary>
        private void DetectTransactionTypesID()
        {
            foreach (System.Data.DataRow tr in TransactionTypesDT.Rows)
            {
                switch (tr["GUID"].ToString())
                {
                    case "DBE6D069-453E-4DB5-A010-D528DD66227D":
                        // GetIntValue converts the ID from its text form, as it does for every
                        // branch below.
                        AcceptOperationsID = MyDORVOTRO_Tools.GetIntValue(tr["OA_TransactionTypesID"].ToString());
                        break;
                    case "FD27857F-2AA4-45E6-9C51-C6DF6284D0B9":
                        TransferOperationsID = MyDORVOTRO_Tools.GetIntValue(tr["OA_TransactionTypesID"].ToString());
                        break;
                    case "51FB3A8D-1B84-4668-B7F9-1F69D269E9B6":
                        SupplyOperationsID = MyDORVOTRO_Tools.GetIntValue(tr["OA_TransactionTypesID"].ToString());
                        break;
                    case "D8EBEA85-FF7A-4459-8293-6F280D17A818":
                        WriteOffOperationsID = MyDORVOTRO_Tools.GetIntValue(tr["OA_TransactionTypesID"].ToString());
                        break;
                    case "BC1B5A6E-07AE-4933-A34C-9ED7F923C5B8":
                        ReturnToSupplierOperationsID = MyDORVOTRO_Tools.GetIntValue(tr["OA_TransactionTypesID"].ToString());
                        break;
                    case "D535E216-9A2E-4049-AF77-70B03859F948":
                        ReturnFromCustomerOperationsID = MyDORVOTRO_Tools.GetIntValue(tr["OA_TransactionTypesID"].ToString());
                        break;
                    case "B5D522B1-79EE-432C-BAB3-FA42A677128E":
                        ManufacturingsID = MyDORVOTRO_Tools.GetIntValue(tr["OA_TransactionTypesID"].ToString());
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the view's field definitions and all transaction types in one call, then resolves
        /// the type IDs; both results are needed before any report SQL is built. On a failed read
        /// it rolls back the active transaction through DB_RollbackTransaction, logs the error
        /// under the method name ListRefresh and returns false.
        /// </summary>
        private bool PreAction(GalmeBex.DPCCstruct pDPCCstruct)
        {
            // -------------------------------------------------------------------------
            // get fields of view...
            MySaveDataToDatabaseForPreList = new DORVOTRO_Tools.SaveDataToDatabasestruct[2];
            // Slot 0 of this array later feeds InsertResultFieldsIntoItemsView, so it must hold
            // the field list when that method runs.
            WorkingDataTableForPreList = new System.Data.DataTable[2];

            MySaveDataToDatabaseForPreList[0].TableName = "OA_ViewFields";
            MySaveDataToDatabaseForPreList[0].ID_FieldName = "OA_ViewFieldsID";
            // Single quotes in ViewName are doubled because the name sits inside an N'' string
            // literal, and a null ViewName becomes an empty literal. The fields come back in
            // SequenceNumber order.
            MySaveDataToDatabaseForPreList[0].WHERE_String = "WHERE OA_ViewsID IN (SELECT [OA_ViewsID] FROM [OA_Views] WHERE [ViewName] =N'" + (ViewName ?? "").Replace("'", "''") + "')";
            MySaveDataToDatabaseForPreList[0].ORDERBY_String = "[SequenceNumber]";

            // All transaction types are read, not only the seven known GUIDs;
            // DetectTransactionTypesID picks out the ones it knows.
            MySaveDataToDatabaseForPreList[1].SQL_SELECT_String = "SELECT [OA_TransactionTypesID],[GUID] FROM [OA_TransactionTypes]";

            if (MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForPreList, WorkingDataTableForPreList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout) == false)
            {
                // The rollback runs before the error is logged; it is handed both the
                // compact-edition and the server transaction by reference.
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);

                return false;
            }

            // Only slot 1 is copied out here; slot 0 stays in WorkingDataTableForPreList for
            // InsertResultFieldsIntoItemsView.
            TransactionTypesDT = WorkingDataTableForPreList[1];
            DetectTransactionTypesID();


            return true;
        }

        /// <summary>
        /// Builds the inner SELECT of the item query. ConstructSQLForView receives the base table,
        /// its key, the field definitions read by PreAction and an extra column list. Every extra
        /// column is the table's FieldBoolean or FieldDouble under a report name, giving the rows
        /// typed columns that the Fill methods add onto. The list opens with a comma so it can
        /// follow the view's own columns. Each alias must be spelled exactly as the Fill methods
        /// spell it, including Quntity and Prodused, because rows are indexed by these names.
        /// </summary>
        private string InsertResultFieldsIntoItemsView(GalmeBex.DPCCstruct pDPCCstruct)
        {
            string ResultFieldsString = ""
                + ",[" + this.TableName + "].[FieldBoolean] AS [HasResult]"
                + ",[" + this.TableName + "].[FieldDouble] AS [Start (Quntity)]"
                + ",[" + this.TableName + "].[FieldDouble] AS [Accept operations (Quntity)]"
                + ",[" + this.TableName + "].[FieldDouble] AS [Transfer operations - out (Quntity)]"
                + ",[" + this.TableName + "].[FieldDouble] AS [Transfer operations - in (Quntity)]"
                + ",[" + this.TableName + "].[FieldDouble] AS [Supply operations (Quntity)]"
                + ",[" + this.TableName + "].[FieldDouble] AS [Write off operations (Quntity)]"
                + ",[" + this.TableName + "].[FieldDouble] AS [Return to supplier operations (Quntity)]"
                + ",[" + this.TableName + "].[FieldDouble] AS [Return from customer operations (Quntity)]"
                + ",[" + this.TableName + "].[FieldDouble] AS [Prodused in manufacturing (Quntity)]"
                + ",[" + this.TableName + "].[FieldDouble] AS [Used in manufacturing (Quntity)]"
                + ",[" + this.TableName + "].[FieldDouble] AS [Miscellaneous - plus (Quntity)]"
                + ",[" + this.TableName + "].[FieldDouble] AS [Miscellaneous - minus (Quntity)]"
                + ",[" + this.TableName + "].[FieldDouble] AS [Balance (Quntity)]"

                + ",[" + this.TableName + "].[FieldDouble] AS [Start (prime cost)]"
                + ",[" + this.TableName + "].[FieldDouble] AS [Accept operations (prime cost)]"
                + ",[" + this.TableName + "].[FieldDouble] AS [Transfer operations - out (prime cost)]"
                + ",[" + this.TableName + "].[FieldDouble] AS [Transfer operations - in (prime cost)]"
                + ",[" + this.TableName + "].[FieldDouble] AS [Supply operations (prime cost)]"
                + ",[" + this.TableName + "].[FieldDouble] AS [Write off operations (prime cost)]"
                + ",[" + this.TableName + "].[FieldDouble] AS [Return to supplier operations (prime cost)]"
                + ",[" + this.TableName + "].[FieldDouble] AS [Return from customer operations (prime cost)]"
                + ",[" + this.TableName + "].[FieldDouble] AS [Prodused in manufacturing (prime cost)]"
                + ",[" + this.TableName + "].[FieldDouble] AS [Used in manufacturing (prime cost)]"
                + ",[" + this.TableName + "].[FieldDouble] AS [Miscellaneous - plus (prime cost)]"
                + ",[" + this.TableName + "].[FieldDouble] AS [Miscellaneous - minus (prime cost)]"
                + ",[" + this.TableName + "].[FieldDouble] AS [Balance (prime cost)]"

                + ",[" + this.TableName + "].[FieldDouble] AS [Accept operations (amount)]"
                + ",[" + this.TableName + "].[FieldDouble] AS [Accept operations (amount without VAT)]"
                + ",[" + this.TableName + "].[FieldDouble] AS [Supply operations (amount)]"
                + ",[" + this.TableName + "].[FieldDouble] AS [Supply operations (amount without VAT)]"
                + ",[" + this.TableName + "].[FieldDouble] AS [Return to supplier operations (amount)]"
                + ",[" + this.TableName + "].[FieldDouble] AS [Return to supplier operations (amount without VAT)]"
                + ",[" + this.TableName + "].[FieldDouble] AS [Return from customer operations (amount)]"
                + ",[" + this.TableName + "].[FieldDouble] AS [Return from customer operations (amount without VAT)]"
                + ",[" + this.TableName + "].[FieldDouble] AS [Supply operations (Unit cost)]"
                + ",[" + this.TableName + "].[FieldDouble] AS [Supply operations (Unit sale price)]"
                + ",[" + this.TableName + "].[FieldDouble] AS [Profit and loss]"
                + ",[" + this.TableName + "].[FieldDouble] AS [Margin]";

            // Reads WorkingDataTableForPreList[0], so this must not run before a successful
            // PreAction.
            return MyDORVOTRO_Tools.ConstructSQLForView(this.TableName, this.IDFieldName, WorkingDataTableForPreList[0], ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ResultFieldsString);
        }



        /// <summary>
        /// Builds the slot 5 query with one row per managerial entry and no grouping: item, amount,
        /// VAT, transaction type and a Rate column. The result is ordered by item, then type, so
        /// Fillmanagerials can walk it alongside the ordered item rows. CurrenciesIDs picks the
        /// rate: -1 takes Rate2 and 0 takes Rate from the joined entry row, while any other value
        /// uses a fixed rate of 1 and becomes a currency filter in the WHERE part.
        /// </summary>
        private string ConstrucesManagerialEntriesSELECTForTurnover(GalmeBex.DPCCstruct pDPCCstruct, string Filter)
        {
            string retval = "";
            // -1 and 0 select how amounts are converted, not a currency ID, which is why they are
            // tested before the general case.
            if (pDPCCstruct.CurrenciesIDs == "-1")
            {
                retval += "SELECT [M].[OA_ItemsID],[M].[Amount],[M].[VAT],[T].[OA_TransactionTypesID],[E].[Rate2] AS [Rate]";
            }
            else if (pDPCCstruct.CurrenciesIDs == "0")
            {
                retval += "SELECT [M].[OA_ItemsID],[M].[Amount],[M].[VAT],[T].[OA_TransactionTypesID],[E].[Rate]";
            }
            else
            {
                retval += "SELECT [M].[OA_ItemsID],[M].[Amount],[M].[VAT],[T].[OA_TransactionTypesID], 1 AS [Rate]";
            }

            // Only entries with SequenceNumber 1 are joined to supply the rate column. The right
            // joins keep managerial entries that have no such entry row, and those get a NULL
            // Rate.
            retval += " FROM [OA_Entries] AS [E] RIGHT JOIN ([OA_Transactions] AS [T] RIGHT JOIN [OA_ManagerialEntries] AS [M] ON [T].[OA_TransactionsID] = [M].[OA_TransactionsID]) ON [M].[OA_TransactionsID] = [E].[OA_TransactionsID] AND [E].[SequenceNumber]=1 ";
            // Only on the non-compact database does the caller's filter restrict these rows,
            // through a subquery on ViewOA_Items; on the compact edition only the item rows
            // themselves are filtered.
            if (ActiveDatabase.isDBCompactEdition == false)
            {
                if (Filter != "")
                {
                    // GlueWHERE shapes Filter to follow FROM [ViewOA_Items]; the trailing AND
                    // joins it to the conditions appended below.
                    retval += @" WHERE [M].[OA_ItemsID] IN (SELECT [OA_ItemsID] FROM [ViewOA_Items] " + MyDORVOTRO_Tools.GlueWHERE(Filter) + ") AND ";
                }
                else
                {
                    retval += @" WHERE ";
                }
            }
            else
            {
                retval += @" WHERE ";
            }
            // The conditions are appended after either a bare WHERE or the filter subquery's
            // trailing AND, so they must not begin with AND.
            retval += ConstructManagerialEntriesWHERE(pDPCCstruct);

            // This order is what the forward-only cursor in Fillmanagerials depends on.
            retval += " ORDER BY [M].[OA_ItemsID],[T].[OA_TransactionTypesID]";

            return retval;
        }

        /// <summary>
        /// Keeps entries of transactions with Delay 0 and HasEntries set, of the accept, supply,
        /// return-to-supplier or return-from-customer types, dated from DiapazonStartDate up to but
        /// excluding DiapazonEndDate. The list can be narrowed further by currency, cost centre and
        /// cost unit. These four types are exactly the ones Fillmanagerials adds up.
        /// </summary>
        private string ConstructManagerialEntriesWHERE(GalmeBex.DPCCstruct pDPCCstruct)
        {
            string retval = "";
            retval += " [T].[Delay]=0 AND [T].[HasEntries]<>0";
            retval += " AND [T].[OA_TransactionTypesID] IN (" + this.AcceptOperationsID + "," + this.SupplyOperationsID + "," + this.ReturnToSupplierOperationsID + "," + this.ReturnFromCustomerOperationsID + " )";
            // The end date is exclusive, so a transaction dated exactly at DiapazonEndDate falls
            // outside the range.
            retval += " AND [T].[TransactionDate]>=" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonStartDate, ActiveDatabase.isDBCompactEdition)
                   + " AND [T].[TransactionDate]<" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonEndDate, ActiveDatabase.isDBCompactEdition);

            // Only values other than empty, 0 and -1 become a currency filter, and here it is
            // tested against the transaction's currency.
            if ((MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CurrenciesIDs) != "") && (pDPCCstruct.CurrenciesIDs != "0") && (pDPCCstruct.CurrenciesIDs != "-1"))
            {
                retval += " AND [T].[OA_CurrenciesID] IN (" + IDList(pDPCCstruct.CurrenciesIDs) + ")";
            }

            // Each list passes through IDList, so its non-numeric parts are dropped before
            // reaching the SQL.
            if (MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostCentreIDs) != "")
            {
                retval += " AND [T].[OA_CostCentreID] IN (" + IDList(pDPCCstruct.CostCentreIDs) + ")";
            }

            if (MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostUnitIDs) != "")
            {
                retval += " AND [T].[OA_CostUnitID] IN (" + IDList(pDPCCstruct.CostUnitIDs) + ")";
            }

            return retval;
        }

        /// <summary>
        /// Rebuilds a comma-separated ID list from its numeric parts only. Each part is trimmed,
        /// parsed as a long with an optional sign in invariant culture and written back in
        /// canonical form. For example, " 3, x,-07" becomes "3,-7". A null, empty or wholly
        /// non-numeric input gives NULL, so the surrounding IN (NULL) matches no row instead of
        /// producing empty parentheses.
        /// </summary>
        private string IDList(string IDs)
        {
            System.Collections.Generic.List<string> Parts = new System.Collections.Generic.List<string>();
            foreach (string Part in (IDs ?? "").Split(','))
            {
                long ID;
                // AllowLeadingSign alone rejects decimals, thousands separators and inner spaces,
                // so "1.5" and "1 000" are dropped.
                if (long.TryParse(Part.Trim(), System.Globalization.NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture, out ID))
                {
                    Parts.Add(ID.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            return Parts.Count > 0 ? string.Join(",", Parts) : "NULL";
        }


        /// <summary>
        /// Builds one of the slot 1 to 4 queries; the single flag that is set picks the date rule
        /// in ConstructEntriesWHERE, and with no flag set no date rule is added. Stock and one
        /// money column are summed per item; the turnover variants also split the sums by
        /// transaction type. Entries reach an item through their account's OA_ItemsID, and every
        /// variant is ordered by item first for the forward-only merge.
        /// </summary>
        private string ConstrucesEntriesSELECTForTurnover(GalmeBex.DPCCstruct pDPCCstruct, Boolean IsStart, Boolean IsTurnoverPlus, Boolean IsTurnoverMinus, Boolean IsEnd, string Filter)
        {
            string retval = "";

            retval = "SELECT SUM([E].[Stock]) AS [Stock],";
            // The money column follows the same CurrenciesIDs rule as the managerial query: -1
            // sums Equivalent2, 0 sums Equivalent, any other value sums Amount.
            if (pDPCCstruct.CurrenciesIDs == "-1")
            {
                retval += "SUM(E.Equivalent2) AS [Amount],";
            }
            else if (pDPCCstruct.CurrenciesIDs == "0")
            {
                retval += "SUM(E.Equivalent) AS [Amount],";
            }
            else
            {
                retval += "SUM(E.Amount) AS [Amount],";
            }

            retval += "[A].[OA_ItemsID] AS [OA_ItemsID]";
            // Only the turnover variants carry the type column, which FillTurnPlus and
            // FillTurnMinus use to choose the target columns.
            if (IsTurnoverPlus || IsTurnoverMinus)
            {
                retval += ",[T].[OA_TransactionTypesID] AS [OA_TransactionTypesID]";
            }

            // The right joins start from the entries; the condition OA_ItemsID>0 below then drops
            // entries whose account has no item.
            retval += " FROM [OA_Accounts] AS [A] RIGHT JOIN ([OA_Transactions] AS [T] RIGHT JOIN [OA_Entries] AS [E] ON [T].[OA_TransactionsID] = [E].[OA_TransactionsID]) ON [A].[OA_AccountsID] = [E].[OA_AccountsID]";

            // Same filter rule as the managerial builder: the item subquery applies only outside
            // the compact edition and only when Filter is not empty.
            if (ActiveDatabase.isDBCompactEdition == false)
            {
                if (Filter != "")
                {
                    retval += @" WHERE [A].[OA_ItemsID] IN (SELECT [OA_ItemsID] FROM [ViewOA_Items] " + MyDORVOTRO_Tools.GlueWHERE(Filter) + ") AND ";
                }
                else
                {
                    retval += @" WHERE ";
                }
            }
            else
            {
                retval += @" WHERE ";
            }

            retval += ConstructEntriesWHERE(pDPCCstruct, IsStart, IsTurnoverPlus, IsTurnoverMinus, IsEnd);
            // Turnover rows are unique per item and type, so FillTurnPlus and FillTurnMinus loop
            // over several rows per item. Start and end rows are unique per item, so FillStart and
            // FillEnd need only one lookup.
            if (IsTurnoverPlus || IsTurnoverMinus)
            {
                retval += " GROUP BY [A].[OA_ItemsID],[T].[OA_TransactionTypesID]";
                retval += " ORDER BY [A].[OA_ItemsID],[T].[OA_TransactionTypesID]";
            }
            else
            {
                retval += " GROUP BY [A].[OA_ItemsID]";
                retval += " ORDER BY [A].[OA_ItemsID]";
            }

            return retval;
        }


        /// <summary>
        /// Start and end totals are cumulative: start sums every entry before DiapazonStartDate and
        /// end every entry before DiapazonEndDate. Plus and minus cover the entries between them,
        /// so start plus both turnover sums equals end, as long as the sums are taken before any
        /// sign change.
        /// </summary>
        private string ConstructEntriesWHERE(GalmeBex.DPCCstruct pDPCCstruct, Boolean IsStart, Boolean IsTurnoverPlus, Boolean IsTurnoverMinus, Boolean IsEnd)
        {
            string retval = "";

            // Delay 0 applies to every variant; the item test excludes entries whose account has
            // no item, or an item ID of 0 or below.
            retval += " [T].[Delay]=0 AND [A].[OA_ItemsID]>0";
            if (IsStart)
            {
                // Strictly before the range start, so an entry dated exactly at DiapazonStartDate
                // counts in turnover, not in the start total.
                retval += " AND [T].[TransactionDate]<" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonStartDate, ActiveDatabase.isDBCompactEdition);
            }
            else if (IsTurnoverPlus)
            {
                // Plus turnover covers a normal entry with positive Stock, or zero Stock and a
                // positive amount; a reverse entry counts the other way round, with negative
                // Stock, or zero Stock and a negative amount. Stock -5 with IsReverseEntry set
                // lands here, while Stock -5 without it lands in the minus query. Entries with
                // zero Stock and zero amount land in neither.
                string AmountsString = "[E].[Amount]";
                if (pDPCCstruct.CurrenciesIDs == "-1")
                {
                    AmountsString = "[E].[Equivalent2]";
                }
                else if (pDPCCstruct.CurrenciesIDs == "0")
                {
                    AmountsString = "[E].[Equivalent]";
                }

                retval += " AND [T].[TransactionDate]>=" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonStartDate, ActiveDatabase.isDBCompactEdition)
                       + " AND [T].[TransactionDate]<" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonEndDate, ActiveDatabase.isDBCompactEdition)
                       + " AND ( ([E].[Stock]>0 AND [E].[IsReverseEntry]=0) OR ([E].[Stock]=0 AND [E].[IsReverseEntry]=0 AND " + AmountsString + ">0 ) "
                       + " OR ([E].[Stock]<0 AND [E].[IsReverseEntry]<>0)OR ([E].[Stock]=0 AND [E].[IsReverseEntry]<>0 AND " + AmountsString + "<0 ) )";
            }
            else if (IsTurnoverMinus)
            {
                // Exact mirror of the plus rule, so an entry with a nonzero Stock or amount is
                // counted in exactly one of the two turnover queries.
                string AmountsString = "[E].[Amount]";
                if (pDPCCstruct.CurrenciesIDs == "-1")
                {
                    AmountsString = "[E].[Equivalent2]";
                }
                else if (pDPCCstruct.CurrenciesIDs == "0")
                {
                    AmountsString = "[E].[Equivalent]";
                }

                retval += " AND [T].[TransactionDate]>=" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonStartDate, ActiveDatabase.isDBCompactEdition)
                       + " AND [T].[TransactionDate]<" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonEndDate, ActiveDatabase.isDBCompactEdition)
                       + " AND ( ([E].[Stock]<0 AND [E].[IsReverseEntry]=0) OR ([E].[Stock]=0 AND [E].[IsReverseEntry]=0 AND " + AmountsString + "<0 ) "
                       + " OR ([E].[Stock]>0 AND [E].[IsReverseEntry]<>0)OR ([E].[Stock]=0 AND [E].[IsReverseEntry]<>0 AND " + AmountsString + ">0 ) )";
            }
            else if (IsEnd)
            {
                // Strictly before the range end, matching the exclusive upper bound of the
                // turnover variants.
                retval += " AND [T].[TransactionDate]<" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonEndDate, ActiveDatabase.isDBCompactEdition);
            }

            // Here the currency, cost centre and cost unit filters use the entry's own columns,
            // while the managerial query tests the transaction's columns.
            if ((MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CurrenciesIDs) != "") && (pDPCCstruct.CurrenciesIDs != "0") && (pDPCCstruct.CurrenciesIDs != "-1"))
            {
                retval += " AND [E].[OA_CurrenciesID] IN (" + IDList(pDPCCstruct.CurrenciesIDs) + ")";
            }

            if (MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostCentreIDs) != "")
            {
                retval += " AND [E].[OA_CostCentreID] IN (" + IDList(pDPCCstruct.CostCentreIDs) + ")";
            }

            if (MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostUnitIDs) != "")
            {
                retval += " AND [E].[OA_CostUnitID] IN (" + IDList(pDPCCstruct.CostUnitIDs) + ")";
            }

            return retval;
        }

        /// <summary>
        /// Merges the five ordered result tables into the item rows in one pass. Each table has its
        /// own cursor, passed by reference from one item row to the next, so the merge depends on
        /// the item rows and every table sharing ascending OA_ItemsID order. The steps run in this
        /// order for each row because FinalValues reads the HasResult flag that the five Fill steps
        /// set, and it may delete the row.
        /// </summary>
        private void FillTurnoverByID(ref System.Data.DataTable ListDataTable, GalmeBex.DPCCstruct pDPCCstruct)
        {
            // All cursors start at row 0 of their table and only move forward across the whole
            // pass.
            int CurrunceIndexForEntriesForStart = 0;
            int CurrunceIndexForEntriesForTurnoverPlus = 0;
            int CurrunceIndexForEntriesForTurnoverMinus = 0;
            int CurrunceIndexForEntriesForEnd = 0;
            int CurrunceIndexForManagerial = 0;

            // DR.Delete in FinalValues only marks an unchanged row, so this loop can go on; the
            // row is removed at AcceptChanges in ListRefresh.
            foreach (System.Data.DataRow DR in ListDataTable.Rows)
            {
                // -------------------------------------------------------------------------
                // Fill Start
                FillStart(DR, ref CurrunceIndexForEntriesForStart);
                // -------------------------------------------------------------------------

                // -------------------------------------------------------------------------
                // Fill Turn plus
                FillTurnPlus(DR, ref CurrunceIndexForEntriesForTurnoverPlus);
                // -------------------------------------------------------------------------

                // -------------------------------------------------------------------------
                // Fill Turn minus
                FillTurnMinus(DR, ref CurrunceIndexForEntriesForTurnoverMinus);
                // -------------------------------------------------------------------------

                // -------------------------------------------------------------------------
                // Fill End
                FillEnd(DR, ref CurrunceIndexForEntriesForEnd);
                // -------------------------------------------------------------------------

                // -------------------------------------------------------------------------
                // Fill managerials
                Fillmanagerials(DR, ref CurrunceIndexForManagerial);
                // -------------------------------------------------------------------------

                // -------------------------------------------------------------------------
                // Add rows
                FinalValues(pDPCCstruct, DR);

                // -------------------------------------------------------------------------
            }
        }

        /// <summary>
        /// A row that no Fill step touched is deleted, unless ShowZeroResults is set, in which case
        /// it is kept with its values as read. Only rows with results get the sign correction and
        /// the derived columns.
        /// </summary>
        private void FinalValues(GalmeBex.DPCCstruct pDPCCstruct, System.Data.DataRow DR)
        {
            // HasResult starts as the FieldBoolean copy from the item query and is set true by any
            // Fill step that found data for this item.
            if (MyDORVOTRO_Tools.GetBooleanValue(DR["HasResult"].ToString()) == false)
            {
                if (pDPCCstruct.ShowZeroResults == false)
                {
                    DR.Delete();
                }
            }
            else
            {
                // The correction must come first, because FillResults divides the corrected,
                // positive supply values.
                CorrectMinusValues(DR);
                FillResults(DR);
            }
        }

        /// <summary>
        /// Derives unit prices, profit and margin from the supply columns after CorrectMinusValues
        /// has run. Example: supply quantity 4, prime cost 100, amount 140 and amount without VAT
        /// 120 give unit cost 25, unit sale price 35, profit 120 - 100 = 20 and margin 20 * 100 /
        /// 120, about 16.67 percent.
        /// </summary>
        private void FillResults(System.Data.DataRow DR)
        {
            // -------------------------------------------------------------------------
            double Unit_cost = 0;
            double Unit_sale_price = 0;

            // With zero supply quantity, both unit columns keep their existing values instead of
            // dividing by zero.
            if (MyDORVOTRO_Tools.GetDoubleValue(DR["Supply operations (Quntity)"].ToString(), 8) != 0)
            {
                Unit_cost = MyDORVOTRO_Tools.GetDoubleValue(DR["Supply operations (prime cost)"].ToString(), 8) / MyDORVOTRO_Tools.GetDoubleValue(DR["Supply operations (Quntity)"].ToString(), 8);
                Unit_sale_price = MyDORVOTRO_Tools.GetDoubleValue(DR["Supply operations (amount)"].ToString(), 8) / MyDORVOTRO_Tools.GetDoubleValue(DR["Supply operations (Quntity)"].ToString(), 8);

                DR["Supply operations (Unit cost)"] = Unit_cost;
                DR["Supply operations (Unit sale price)"] = Unit_sale_price;
            }
            // -------------------------------------------------------------------------

            // -------------------------------------------------------------------------
            double Profit_and_loss = 0;
            double Margin = 0;

            // Profit compares the amount without VAT with the prime cost; the amount with VAT is
            // not used here.
            Profit_and_loss = MyDORVOTRO_Tools.GetDoubleValue(DR["Supply operations (amount without VAT)"].ToString(), 8)
                            - MyDORVOTRO_Tools.GetDoubleValue(DR["Supply operations (prime cost)"].ToString(), 8);

            DR["Profit and loss"] = Profit_and_loss;

            // Margin is a percentage of the amount without VAT and stays 0 when that amount is 0.
            if (MyDORVOTRO_Tools.GetDoubleValue(DR["Supply operations (amount without VAT)"].ToString(), 8) != 0)
            {
                Margin = MyDORVOTRO_Tools.GetDoubleValue(DR["Profit and loss"].ToString(), 8) * 100 / MyDORVOTRO_Tools.GetDoubleValue(DR["Supply operations (amount without VAT)"].ToString(), 8);
            }

            DR["Margin"] = Margin;
            // -------------------------------------------------------------------------
        }

        /// <summary>
        /// Negates and rounds to 8 decimals the quantity and prime cost of the transfer-out,
        /// supply, write-off, return-to-supplier, used-in-manufacturing and miscellaneous-minus
        /// columns, so sums read with a negative sign show as positive. For example, supply -4 and
        /// -100 become 4 and 100. Accept, transfer-in, return-from-customer, produced,
        /// miscellaneous-plus, start and balance columns keep their sign.
        /// </summary>
        private void CorrectMinusValues(System.Data.DataRow DR)
        {
            // Every pair negates the value already in the row, so running this twice on a row
            // would restore the original sign.
            DR["Transfer operations - out (Quntity)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Transfer operations - out (Quntity)"].ToString(), 8) * (-1), 8);
            DR["Transfer operations - out (prime cost)"] = Math.Round( MyDORVOTRO_Tools.GetDoubleValue(DR["Transfer operations - out (prime cost)"].ToString(), 8) * (-1), 8);

            DR["Supply operations (Quntity)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Supply operations (Quntity)"].ToString(), 8) * (-1), 8);
            DR["Supply operations (prime cost)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Supply operations (prime cost)"].ToString(), 8) * (-1), 8);

            DR["Write off operations (Quntity)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Write off operations (Quntity)"].ToString(), 8) * (-1), 8);
            DR["Write off operations (prime cost)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Write off operations (prime cost)"].ToString(), 8) * (-1), 8);

            DR["Return to supplier operations (Quntity)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Return to supplier operations (Quntity)"].ToString(), 8) * (-1), 8);
            DR["Return to supplier operations (prime cost)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Return to supplier operations (prime cost)"].ToString(), 8) * (-1), 8);

            DR["Used in manufacturing (Quntity)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Used in manufacturing (Quntity)"].ToString(), 8) * (-1), 8);
            DR["Used in manufacturing (prime cost)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Used in manufacturing (prime cost)"].ToString(), 8) * (-1), 8);

            DR["Miscellaneous - minus (Quntity)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Miscellaneous - minus (Quntity)"].ToString(), 8) * (-1), 8);
            DR["Miscellaneous - minus (prime cost)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Miscellaneous - minus (prime cost)"].ToString(), 8) * (-1), 8);
        }

        /// <summary>
        /// Adds the item's start totals in one lookup, since slot 1 holds one row per item. Like
        /// every Fill step it adds to the column's existing value, but unlike the others it does
        /// not round.
        /// </summary>
        private void FillStart(System.Data.DataRow DR, ref int CurrenctIndex)
        {
            // A return of -1 means no row for this item; CurrenctIndex is passed by reference so
            // the lookup can move it forward for the next item.
            int i = MyDORVOTRO_Tools.FindIDInDataTable(EntriesForStart, "OA_ItemsID", MyDORVOTRO_Tools.GetIntValue(DR["OA_ItemsID"].ToString()), ref CurrenctIndex);
            if (i == -1)
            {
                return;
            }

            DR["Start (Quntity)"] = MyDORVOTRO_Tools.GetDoubleValue(DR["Start (Quntity)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(EntriesForStart.Rows[i]["Stock"].ToString(), 8);
            DR["Start (prime cost)"] = MyDORVOTRO_Tools.GetDoubleValue(DR["Start (prime cost)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(EntriesForStart.Rows[i]["Amount"].ToString(), 8);

            // Any start row, even one with zero sums, marks the item as having results.
            DR["HasResult"] = true;
        }

        /// <summary>
        /// Adds every plus-turnover row of the current item, one per transaction type, to that
        /// type's column pair; types other than the seven known IDs go to Miscellaneous - plus.
        /// Transfer rows go to transfer-in and manufacturing rows to produced. Accept, supply,
        /// write-off and both return types share their columns with FillTurnMinus, so those columns
        /// end up holding the sum of both directions.
        /// </summary>
        private void FillTurnPlus(System.Data.DataRow DR, ref int CurrenctIndex)
        {
            // The loop ends when the lookup finds no further row for this item, or leaves
            // CurrenctIndex negative.
            while (CurrenctIndex >= 0)
            {
                int i = MyDORVOTRO_Tools.FindIDInDataTable(EntriesForTurnoverPlus, "OA_ItemsID", MyDORVOTRO_Tools.GetIntValue(DR["OA_ItemsID"].ToString()), ref CurrenctIndex);

                if (i == -1)
                {
                    return;
                }

                System.Data.DataRow SearchRow = EntriesForTurnoverPlus.Rows[i];
                // The branches are tested in a fixed order, so if two of the type IDs were equal
                // the first matching branch would take the row.
                if (MyDORVOTRO_Tools.GetIntValue(SearchRow["OA_TransactionTypesID"].ToString()) == this.AcceptOperationsID)
                {
                    DR["Accept operations (Quntity)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Accept operations (Quntity)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Stock"].ToString(), 8), 8);
                    DR["Accept operations (prime cost)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Accept operations (prime cost)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Amount"].ToString(), 8), 8);
                }
                else if (MyDORVOTRO_Tools.GetIntValue(SearchRow["OA_TransactionTypesID"].ToString()) == this.TransferOperationsID)
                {
                    DR["Transfer operations - in (Quntity)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Transfer operations - in (Quntity)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Stock"].ToString(), 8), 8);
                    DR["Transfer operations - in (prime cost)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Transfer operations - in (prime cost)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Amount"].ToString(), 8), 8);
                }
                else if (MyDORVOTRO_Tools.GetIntValue(SearchRow["OA_TransactionTypesID"].ToString()) == this.SupplyOperationsID)
                {
                    DR["Supply operations (Quntity)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Supply operations (Quntity)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Stock"].ToString(), 8), 8);
                    DR["Supply operations (prime cost)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Supply operations (prime cost)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Amount"].ToString(), 8), 8);
                }
                else if (MyDORVOTRO_Tools.GetIntValue(SearchRow["OA_TransactionTypesID"].ToString()) == this.WriteOffOperationsID)
                {
                    DR["Write off operations (Quntity)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Write off operations (Quntity)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Stock"].ToString(), 8), 8);
                    DR["Write off operations (prime cost)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Write off operations (prime cost)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Amount"].ToString(), 8), 8);
                }
                else if (MyDORVOTRO_Tools.GetIntValue(SearchRow["OA_TransactionTypesID"].ToString()) == this.ReturnToSupplierOperationsID)
                {
                    DR["Return to supplier operations (Quntity)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Return to supplier operations (Quntity)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Stock"].ToString(), 8), 8);
                    DR["Return to supplier operations (prime cost)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Return to supplier operations (prime cost)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Amount"].ToString(), 8), 8);
                }
                else if (MyDORVOTRO_Tools.GetIntValue(SearchRow["OA_TransactionTypesID"].ToString()) == this.ReturnFromCustomerOperationsID)
                {
                    DR["Return from customer operations (Quntity)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Return from customer operations (Quntity)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Stock"].ToString(), 8), 8);
                    DR["Return from customer operations (prime cost)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Return from customer operations (prime cost)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Amount"].ToString(), 8), 8);
                }
                else if (MyDORVOTRO_Tools.GetIntValue(SearchRow["OA_TransactionTypesID"].ToString()) == this.ManufacturingsID)
                {
                    DR["Prodused in manufacturing (Quntity)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Prodused in manufacturing (Quntity)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Stock"].ToString(), 8), 8);
                    DR["Prodused in manufacturing (prime cost)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Prodused in manufacturing (prime cost)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Amount"].ToString(), 8), 8);
                }
                else
                {
                    DR["Miscellaneous - plus (Quntity)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Miscellaneous - plus (Quntity)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Stock"].ToString(), 8), 8);
                    DR["Miscellaneous - plus (prime cost)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Miscellaneous - plus (prime cost)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Amount"].ToString(), 8), 8);
                }

                DR["HasResult"] = true;

                // Steps past the row just added, so the next lookup starts at this item's next
                // type row or at a later item.
                CurrenctIndex++;
            }
        }

        /// <summary>
        /// Mirror of FillTurnPlus over the minus-turnover rows: transfer rows go to transfer-out,
        /// manufacturing rows to used-in-manufacturing, and unknown types to Miscellaneous - minus.
        /// Sums are added with the sign they have in the query; CorrectMinusValues later negates
        /// the columns it covers.
        /// </summary>
        private void FillTurnMinus(System.Data.DataRow DR, ref int CurrenctIndex)
        {
            while (CurrenctIndex >= 0)
            {
                int i = MyDORVOTRO_Tools.FindIDInDataTable(EntriesForTurnoverMinus, "OA_ItemsID", MyDORVOTRO_Tools.GetIntValue(DR["OA_ItemsID"].ToString()), ref CurrenctIndex);

                if (i == -1)
                {
                    return;
                }

                System.Data.DataRow SearchRow = EntriesForTurnoverMinus.Rows[i];
                if (MyDORVOTRO_Tools.GetIntValue(SearchRow["OA_TransactionTypesID"].ToString()) == this.AcceptOperationsID)
                {
                    DR["Accept operations (Quntity)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Accept operations (Quntity)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Stock"].ToString(), 8), 8);
                    DR["Accept operations (prime cost)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Accept operations (prime cost)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Amount"].ToString(), 8), 8);
                }
                else if (MyDORVOTRO_Tools.GetIntValue(SearchRow["OA_TransactionTypesID"].ToString()) == this.TransferOperationsID)
                {
                    DR["Transfer operations - out (Quntity)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Transfer operations - out (Quntity)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Stock"].ToString(), 8), 8);
                    DR["Transfer operations - out (prime cost)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Transfer operations - out (prime cost)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Amount"].ToString(), 8), 8);
                }
                else if (MyDORVOTRO_Tools.GetIntValue(SearchRow["OA_TransactionTypesID"].ToString()) == this.SupplyOperationsID)
                {
                    DR["Supply operations (Quntity)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Supply operations (Quntity)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Stock"].ToString(), 8), 8);
                    DR["Supply operations (prime cost)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Supply operations (prime cost)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Amount"].ToString(), 8), 8);
                }
                else if (MyDORVOTRO_Tools.GetIntValue(SearchRow["OA_TransactionTypesID"].ToString()) == this.WriteOffOperationsID)
                {
                    DR["Write off operations (Quntity)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Write off operations (Quntity)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Stock"].ToString(), 8), 8);
                    DR["Write off operations (prime cost)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Write off operations (prime cost)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Amount"].ToString(), 8), 8);
                }
                else if (MyDORVOTRO_Tools.GetIntValue(SearchRow["OA_TransactionTypesID"].ToString()) == this.ReturnToSupplierOperationsID)
                {
                    DR["Return to supplier operations (Quntity)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Return to supplier operations (Quntity)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Stock"].ToString(), 8), 8);
                    DR["Return to supplier operations (prime cost)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Return to supplier operations (prime cost)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Amount"].ToString(), 8), 8);
                }
                else if (MyDORVOTRO_Tools.GetIntValue(SearchRow["OA_TransactionTypesID"].ToString()) == this.ReturnFromCustomerOperationsID)
                {
                    DR["Return from customer operations (Quntity)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Return from customer operations (Quntity)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Stock"].ToString(), 8), 8);
                    DR["Return from customer operations (prime cost)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Return from customer operations (prime cost)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Amount"].ToString(), 8), 8);
                }
                else if (MyDORVOTRO_Tools.GetIntValue(SearchRow["OA_TransactionTypesID"].ToString()) == this.ManufacturingsID)
                {
                    DR["Used in manufacturing (Quntity)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Used in manufacturing (Quntity)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Stock"].ToString(), 8), 8);
                    DR["Used in manufacturing (prime cost)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Used in manufacturing (prime cost)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Amount"].ToString(), 8), 8);
                }
                else
                {
                    DR["Miscellaneous - minus (Quntity)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Miscellaneous - minus (Quntity)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Stock"].ToString(), 8), 8);
                    DR["Miscellaneous - minus (prime cost)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Miscellaneous - minus (prime cost)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Amount"].ToString(), 8), 8);
                }

                DR["HasResult"] = true;

                // Same forward step as in FillTurnPlus, on the minus cursor, which is independent
                // of the plus one.
                CurrenctIndex++;
            }
        }

        /// <summary>
        /// Adds the item's cumulative totals before DiapazonEndDate to the balance columns, in one
        /// lookup, since slot 4 holds one row per item.
        /// </summary>
        private void FillEnd(System.Data.DataRow DR, ref int CurrenctIndex)
        {
            int i = MyDORVOTRO_Tools.FindIDInDataTable(EntriesForEnd, "OA_ItemsID", MyDORVOTRO_Tools.GetIntValue(DR["OA_ItemsID"].ToString()), ref CurrenctIndex);
            if (i == -1)
            {
                return;
            }

            DR["Balance (Quntity)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Balance (Quntity)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(EntriesForEnd.Rows[i]["Stock"].ToString(), 8), 8);
            DR["Balance (prime cost)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Balance (prime cost)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(EntriesForEnd.Rows[i]["Amount"].ToString(), 8), 8);

            DR["HasResult"] = true;
        }

        /// <summary>
        /// Adds every managerial entry of the current item to the amount columns of its transaction
        /// type, converted with the row's Rate. Example: Amount 120, VAT 20 and Rate 2 add 240 to
        /// the amount column and 120*2 - 20*2 = 200 to the without-VAT column. A row of any other
        /// type only sets HasResult.
        /// </summary>
        private void Fillmanagerials(System.Data.DataRow DR, ref int CurrenctIndex)
        {
            while (CurrenctIndex >= 0)
            {
                int i = MyDORVOTRO_Tools.FindIDInDataTable(ManagerialEntries, "OA_ItemsID", MyDORVOTRO_Tools.GetIntValue(DR["OA_ItemsID"].ToString()), ref CurrenctIndex);

                if (i == -1)
                {
                    return;
                }

                System.Data.DataRow SearchRow = ManagerialEntries.Rows[i];
                if (MyDORVOTRO_Tools.GetIntValue(SearchRow["OA_TransactionTypesID"].ToString()) == this.AcceptOperationsID)
                {
                    // Rate multiplies both the amount and the VAT, so with the fixed rate of 1 for
                    // a currency list, values stay in the entry's own currency.
                    DR["Accept operations (amount)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Accept operations (amount)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Amount"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Rate"].ToString(), 8), 8);
                    DR["Accept operations (amount without VAT)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Accept operations (amount without VAT)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Amount"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Rate"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(SearchRow["VAT"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Rate"].ToString(), 8), 8);
                }
                if (MyDORVOTRO_Tools.GetIntValue(SearchRow["OA_TransactionTypesID"].ToString()) == this.SupplyOperationsID)
                {
                    DR["Supply operations (amount)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Supply operations (amount)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Amount"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Rate"].ToString(), 8), 8);
                    DR["Supply operations (amount without VAT)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Supply operations (amount without VAT)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Amount"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Rate"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(SearchRow["VAT"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Rate"].ToString(), 8), 8);
                }
                if (MyDORVOTRO_Tools.GetIntValue(SearchRow["OA_TransactionTypesID"].ToString()) == this.ReturnToSupplierOperationsID)
                {
                    DR["Return to supplier operations (amount)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Return to supplier operations (amount)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Amount"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Rate"].ToString(), 8), 8);
                    DR["Return to supplier operations (amount without VAT)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Return to supplier operations (amount without VAT)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Amount"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Rate"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(SearchRow["VAT"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Rate"].ToString(), 8), 8);
                }
                if (MyDORVOTRO_Tools.GetIntValue(SearchRow["OA_TransactionTypesID"].ToString()) == this.ReturnFromCustomerOperationsID)
                {
                    DR["Return from customer operations (amount)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Return from customer operations (amount)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Amount"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Rate"].ToString(), 8), 8);
                    DR["Return from customer operations (amount without VAT)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Return from customer operations (amount without VAT)"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Amount"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Rate"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(SearchRow["VAT"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(SearchRow["Rate"].ToString(), 8), 8);
                }

                // A managerial entry alone is enough for the item row to count as having results.
                DR["HasResult"] = true;

                // Moves the managerial cursor past this entry, so entries of the same item and
                // type are all added one after another.
                CurrenctIndex++;
            }
        }
    }
}
