/*
 * Loads, edits and saves the E, G and S formula strings of an OA_FixedAssetsFormula record. It
 * also builds one running-balance statement for an item out of two account statements.
 * FixedAssetsFormula keeps the active DataBase, the read structures and the fetched table in
 * fields. Because of that, Get or GetByID must run before Update, and ListFillData must run before
 * ListRefresh. Reads go through DORVOTRO_Tools with view permissions applied, and Update saves
 * inside a transaction that it either commits or rolls back. FixedAssetsStatement resolves the
 * item's two account codes, fetches an AccountStatement table for each, and merges them into one
 * sorted table whose balances are recomputed row by row and closed with a totals row.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using GalmeBex;

namespace OA_BusinessObject
{
    #region FixedAssetsFormula
    /// <summary>
    /// Holds one formula record: Get reads the row into DataTable_ and copies its E, G and S
    /// columns into the public string fields, callers edit those strings, and Update copies them
    /// back and saves. The list methods keep their own structure and result arrays, so refreshing a
    /// list does not disturb a record loaded by Get.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class FixedAssetsFormula
    {
        #region Properties

        /// <summary>
        /// After any failed helper call, its ErrorNumber, ErrorDescription and ErrorCommand are
        /// read to build the error entry on the DataBase.
        /// </summary>
        private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();

        /// <summary>
        /// Set by ListFillData, Get and GetByID; every later call takes its connections,
        /// transactions and timeout from here, so the other methods cannot run before one of these.
        /// </summary>
        private DataBase ActiveDatabase;
        /// <summary>
        /// GetProperties always sets this to ActionType_Update; Update passes it to IsActionEnable
        /// and, as its hash code, to the permission and save calls.
        /// </summary>
        public ActionTypeENUM UpdateAction;

        /// <summary>
        /// The table read by GetProperties; SetProperties and Update read and write its first row,
        /// so it must hold at least one row before Update.
        /// </summary>
        DataTable DataTable_ = new DataTable();
        DataTable DataTableForCheckProps = new DataTable();

        // 數據獲取參數
        private int _ID;

        /// <summary>
        /// Values of the E, G and S columns, trimmed on read and written back as they stand by
        /// SetProperties.
        /// </summary>
        public string EFormula;
        public string GFormula;
        public string SFormula;
        /// <summary>
        /// ViewName is used for list reads and permission checks, TableName for the single-record
        /// read and save, and IDFieldName is the key column in both.
        /// </summary>
        public string ViewName = "ViewOA_FixedAssetsFormula";
        public string TableName = "OA_FixedAssetsFormula";
        public string IDFieldName = "OA_FixedAssetsFormulaID";

        /// <summary>
        /// One-element structure and result arrays used only by ListFillData and ListRefresh.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private DataTable[] WorkingDataTableForList;
        /// <summary>
        /// Passed by reference to the list read and held here between refreshes.
        /// </summary>
        private SqlDataAdapter DBSqlDataAdapter;
        private SqlCeDataAdapter DBCeSqlCeDataAdapter;
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        private DataTable[] WorkingDataTable;
        /// <summary>
        /// Filled by DB_BeginTransaction and handed back unchanged to the matching commit or
        /// rollback call.
        /// </summary>
        private bool IsExternalDBTransaction;

        #endregion Properties

        /// <summary>
        /// 提供表格數據
        /// </summary>
        public DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            // Returns whatever table ListRefresh left; the boolean result is dropped, so a failed
            // read shows only as an empty table.
            DataTable _dt = new DataTable();
            ListFillData(pActiveDataBase, ref _dt, SELECT_TOP_RecordsCount, Filter_String, SORT_String);
            return _dt;
        }

        /// <summary>
        /// 提供表格數據
        /// </summary>
        /// 
        /// 2020-11-08
        public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            // Stores the database and builds a fresh one-element read structure against the view;
            // ListRefresh depends on both, which is why it must follow this call.
            ActiveDatabase = pActiveDataBase;
            MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableForList = new DataTable[1];
            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

            // ListRefresh replaces this filter with the permission-adjusted one built from
            // Filter_String, so this value only matters until then.
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;

            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

            return ListRefresh(ref ListDataTable, Filter_String, SORT_String);
        }

        // 刷新表格數據
        // 2012-06-11
        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String)
        {
            // Only the sort and the filter are reset here; the view, key and row limit come from
            // the last ListFillData call, and calling this first fails on the null structure
            // array.
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;

            // When the table is not readable, the filter 1=2 matches no row, so the read returns
            // no data instead of being refused.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }
            else
            {
                // View權限
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String);
            }

            // On success the helper leaves the result in WorkingDataTableForList[0], which becomes
            // the caller's table.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList,
                    ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection,
                    ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                // The failed read is logged on the DataBase under the name ListRefresh before the
                // fallback read below.
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription,
                    MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);

                // 重新加載數據為空
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                // The sort is cleared as well, so the fallback query carries neither the filter
                // nor the sort of the read that failed.
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";

                // The result of this retry is not checked; whatever it leaves in
                // WorkingDataTableForList[0] is handed to the caller.
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList,
                            ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans,
                            ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

                // Any exception from the assignment is swallowed; the method returns false on this
                // path either way.
                try
                {
                    ListDataTable = WorkingDataTableForList[0];
                }
                catch
                { }

                return false;
            }

            ListDataTable = WorkingDataTableForList[0];
            return true;
        }

        // 同步ListDataTable的一条記錄
        // 2012-09-06
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {
            // Refreshes the row with key ID_Values in ListDataTable, using the caller's DataBase
            // and view name together with this object's IDFieldName field as the key column.
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values,
                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans,
                ActiveDatabase.CommandTimeout);
        }

        #region 数据库有影响的方法

        #region Get Methods
        /// <summary>
        /// 根据指定Id(主键)获取对象
        /// </summary>
        /// <param name="pID">编码(主键)</param>
        public bool Get(int pID, DataBase pActiveDataBase)
        {
            // Get and GetByID take the same steps: store the key and database, then load the
            // record for update.
            _ID = pID;
            ActiveDatabase = pActiveDataBase;

            return GetProperties(ActionTypeENUM.ActionType_Update, true);
        }

        /// <summary>
        /// 根据指定Id(主键)获取对象
        /// </summary>
        /// <param name="pID">编码(主键)</param>
        public bool GetByID(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;

            return GetProperties(ActionTypeENUM.ActionType_Update, true);
        }

        /// <summary>
        /// Loads the record with key _ID from TableName into DataTable_ and copies its formula
        /// columns into the public fields. It returns false when the table is not readable or the
        /// read fails. It returns true after a successful read even if no row matches; in that case
        /// _ID and the formula fields keep their previous values, and DataTable_ has no row for
        /// Update.
        /// </summary>
        private bool GetProperties(ActionTypeENUM pUpdateAction, bool GetValueByID)
        {
            // Recorded before the permission check, so it is set even when the read is refused.
            UpdateAction = pUpdateAction;

            // View權限
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                return false;
            }

            // 創建存貯結構
            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            // New arrays are built on each call, so Update always saves the structure of the
            // latest read.
            WorkingDataTable = new DataTable[1];

            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            if (GetValueByID)
            {
                // With _ID = 5 the filter becomes "WHERE OA_FixedAssetsFormulaID = 5"; unlike the
                // list filter, this one carries its own WHERE keyword.
                MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            }

            // 補充View權限
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable,
                        ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection,
                        ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription,
                    MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }

            // DataTable_ is the same object held in WorkingDataTable[0], so the edits made by
            // SetProperties are what SaveOneToManyDataToDatabase later finds there.
            DataTable_ = WorkingDataTable[0];

            if (DataTable_.Rows.Count > 0)
            {
                // Only the first row is used; _ID is taken again from its key column as parsed by
                // GetIntValue.
                _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
                EFormula = DataTable_.Rows[0]["E"].ToString().Trim();
                GFormula = DataTable_.Rows[0]["G"].ToString().Trim();
                SFormula = DataTable_.Rows[0]["S"].ToString().Trim();
            }

            return true;
        }

        /// <summary>
        /// Writes the three public strings back into the first loaded row; this requires a
        /// successful Get that found a row, because Rows[0] must exist.
        /// </summary>
        private void SetProperties()
        {
            DataTable_.Rows[0]["E"] = EFormula;
            DataTable_.Rows[0]["G"] = GFormula;
            DataTable_.Rows[0]["S"] = SFormula;
        }

        #endregion Get Methods 

        #region Update Methods
        /// <summary>
        /// 更新對象到資料庫
        /// </summary>
        public bool Update()
        {
            // The edited strings are copied into the loaded row first, because both the permission
            // check and the save read that row.
            SetProperties();

            // A refused action returns before any transaction is opened, so there is nothing to
            // roll back.
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }

            // 做成事務
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition,
                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            // Control Permission 設置對MySaveDataToDatabase的屬性修改
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);

            //20201113
            if (!MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID,
                                        ParentID_Or_MinusOne: -1,
                                        DefaultFieldName: "Name",
                                        DataStruct: MySaveDataToDatabase,
                                        WorkingDataTable: WorkingDataTable,
                                        DBCeConnection: ActiveDatabase.DBCeConnection,
                                        oCeTrans: ActiveDatabase.oCeTrans,
                                        DBConnection: ActiveDatabase.DBConnection,
                                        oTrans: ActiveDatabase.oTrans,
                                        CommandTimeout: ActiveDatabase.CommandTimeout,
                                        pMakeLog: ActiveDatabase.MakeActionLog,
                                        OA_UsersID: ActiveDatabase.OA_UsersID,
                                        ActionSource: this.GetType().Name))
            {
                // A failed save is rolled back with the same flag and edition used to begin the
                // transaction, then logged under the name Update.
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", MyDORVOTRO_Tools.ErrorDescription,
                        MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "Update", "DORVOTRO_Administrate", 0);
                
                return false;
            }

            // The commit happens only after a successful save.
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            // Re-reading the key from the saved row keeps ID in step with what the save left in
            // DataTable_.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());
            return true;
        }
        #endregion Update Methods

        #region Database table fileds read only property
        // ID
        public int ID
        {
            // Returns the key from the last read or successful Update; it stays 0 until one of
            // them assigns it.
            get
            {
                return _ID;
            }
        }
        #endregion Database table fileds read only property

        #endregion 数据库有影响的方法
    }
    #endregion FixedAssetsFormula

    #region FixedAssetsStatement
    /// <summary>
    /// AccountStatement module
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class FixedAssetsStatement
    {
        #region Properties

        /// <summary>
        /// FixedAssetsStatement combines the statements of the accounts named by an item's
        /// OA_AccountsID and TotalWearOA_AccountsID columns into one table. The rows come from
        /// AccountStatement.ListFillData, called in ListRefresh, not from this class's own view.
        /// </summary>
        public string ViewName = "ViewOA_Entries";
        public string TableName = "OA_Entries";
        public string IDFieldName = "OA_EntriesID";

        private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
        /// <summary>
        /// Replaced by the caller's DataBase in ListFillData; ListRefresh and the account lookups
        /// use whichever instance is held here.
        /// </summary>
        private DataBase ActiveDatabase = new DataBase();
        private Balances MyBalances = new Balances();

        public int AccountType;
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private DataTable[] WorkingDataTableForList;
        private bool IsExternalDBTransaction;
        private int SELECT_TOP_RecordsCount;

        #endregion Properties

        /// <summary>
        /// 提供表格數據
        /// </summary>
        public DataTable GetDataTable(DataBase pActiveDataBase, DPCC pDPCC, int ItemID)
        {
            // The DPCC object's Structure is what gets passed on; the boolean result is dropped,
            // so a failure shows only as an empty table.
            DataTable _dt = new DataTable();
            ListFillData(pActiveDataBase, ref _dt, pDPCC.Structure, ItemID);
            return _dt;
        }

        /// <summary>
        /// 提供表格数据。
        /// </summary>
        public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable,
                                 DPCCstruct pDPCCstruct, int ItemID)
        {
            // Stores the database that ListRefresh and its account lookups use.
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
        /// 刷新一副量表数据。
        /// </summary>
        public bool ListRefresh(ref DataTable ListDataTable, DPCCstruct pDPCCstruct, int ItemID)
        { 
            // With a non-zero ItemID, this reads the item's two parent account IDs, resolves each
            // one to the item's own account with GetAccountByParent, and turns those IDs into
            // account codes. With ItemID 0, IPTD and AWTD stay empty strings and are passed on as
            // they are.
            DataTable dt = new DataTable();
            int IPTDAccountsID = 0;
            int AWTDAccountsID = 0;
            string IPTD = "";
            string AWTD = "";

            if (ItemID != 0)
            {
                // ItemID is concatenated as an integer; a failed item query returns false and
                // leaves ListDataTable unchanged. Only the first returned row is read.
                if (!MyDORVOTRO_Tools.FillDataTableFromDatabase(@"SELECT OA_AccountsID, TotalWearOA_AccountsID FROM OA_Items WHERE OA_ItemsID = " + ItemID,
                                    dt, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans,
                                    ActiveDatabase.oTrans))
                {
                    return false;
                }

                Account account = new Account();
                // GetAccountByParent is called with the Item category and ItemID, once for the
                // parent from OA_AccountsID and once for the parent from TotalWearOA_AccountsID.
                IPTDAccountsID = account.GetAccountByParent(MyDORVOTRO_Tools.GetIntValue(dt.Rows[0]["OA_AccountsID"].ToString()),
                    AccountCategoryENUM.Item, ItemID, ActiveDatabase, false, false);
                AWTDAccountsID = account.GetAccountByParent(MyDORVOTRO_Tools.GetIntValue(dt.Rows[0]["TotalWearOA_AccountsID"].ToString()),
                    AccountCategoryENUM.Item, ItemID, ActiveDatabase, false, false);

                // Each resolved ID is turned into the Account column value that is passed to
                // AccountStatement.ListFillData.
                IPTD = MyDORVOTRO_Tools.GetValue(@"SELECT Account FROM OA_Accounts WHERE OA_AccountsID = "+ IPTDAccountsID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans,
                                    ActiveDatabase.oTrans);
                AWTD = MyDORVOTRO_Tools.GetValue(@"SELECT Account FROM OA_Accounts WHERE OA_AccountsID = " + AWTDAccountsID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans,
                                    ActiveDatabase.oTrans);
            }

            DataTable dt1 = new DataTable();
            DataTable dt2 = new DataTable();
            AccountStatement AS = new AccountStatement();

            // Each account code gets its own statement table; if either read fails, the refresh
            // stops with false before any merge.
            if (!AS.ListFillData(ActiveDatabase, ref dt1, pDPCCstruct, IPTD, 0, false))
            {
                return false;
            }
            
            if (!AS.ListFillData(ActiveDatabase, ref dt2, pDPCCstruct, AWTD, 0, false))
            {
                return false;
            }

            // The merged table replaces the caller's table only when both reads succeed.
            ListDataTable = MergeTables(dt1, dt2);
            return true;
        }

        /// <summary>
        /// 合成兩個統計表
        /// </summary>
        private DataTable MergeTables(DataTable table1, DataTable table2)
        {
            // Clone copies table1's columns but no rows; table2's values are read and imported by
            // the same column names.
            DataTable finalTable = table1.Clone();
            DataRow item;

            // When only one table has rows, that table is returned as it is, without the combined
            // opening row, the recomputed balances or the final row built below.
            if (table1.Rows.Count == 0 && table2.Rows.Count == 0)
            {
                return finalTable;
            }
            else if(table1.Rows.Count != 0 && table2.Rows.Count == 0)
            {
                return table1;
            }
            else if (table1.Rows.Count == 0 && table2.Rows.Count != 0)
            {
                return table2;
            }

            // _maxIndex is the index of the longer table's last row. The loop stops before it, and
            // each table's rows are imported only below its own last index, so the last row of
            // each table is left out. Example: with 5 and 3 rows, _maxIndex is 4, so table1 rows 1
            // to 3 and table2 row 1 are imported.
            int _maxIndex = table1.Rows.Count < table2.Rows.Count ? (table2.Rows.Count-1) : (table1.Rows.Count-1);

            for (int i = 0; i < _maxIndex; i++)
            {
                // Row 0 of the result starts as a copy of table1's row 0. Each of the seven
                // balance columns takes the sum of both tables' row 0, rounded to 8 decimals; the
                // other columns keep table1's values.
                if (i == 0)
                {
                    item = finalTable.NewRow();
                    item.ItemArray = table1.Rows[i].ItemArray;
                    item["Debit balance"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(table1.Rows[i]["Debit balance"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(table2.Rows[i]["Debit balance"].ToString(), 8), 8);
                    item["Credit balance"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(table1.Rows[i]["Credit balance"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(table2.Rows[i]["Credit balance"].ToString(), 8), 8);
                    item["Debit equivalent balance"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(table1.Rows[i]["Debit equivalent balance"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(table2.Rows[i]["Debit equivalent balance"].ToString(), 8), 8);
                    item["Credit equivalent balance"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(table1.Rows[i]["Credit equivalent balance"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(table2.Rows[i]["Credit equivalent balance"].ToString(), 8), 8);
                    item["Debit equivalent2 balance"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(table1.Rows[i]["Debit equivalent2 balance"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(table2.Rows[i]["Debit equivalent2 balance"].ToString(), 8), 8);
                    item["Credit equivalent2 balance"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(table1.Rows[i]["Credit equivalent2 balance"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(table2.Rows[i]["Credit equivalent2 balance"].ToString(), 8), 8);
                    item["Stock balance"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(table1.Rows[i]["Stock balance"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(table2.Rows[i]["Stock balance"].ToString(), 8), 8);
                    finalTable.Rows.Add(item);
                }
                else
                {
                    // ImportRow copies the row's values into finalTable's schema and leaves the
                    // source tables untouched.
                    if (i < table1.Rows.Count-1)
                        finalTable.ImportRow(table1.Rows[i]);
                    if (i < table2.Rows.Count-1)
                        finalTable.ImportRow(table2.Rows[i]);
                }
            }

            
            double _DebitBalance = 0;
            double _DebitEquivalentBalance = 0;
            double _DebitEquivalent2Balance = 0;
            double _StockBalance = 0;
            double _DebitTotal = 0;
            double _DebitEquivalentTotal = 0;
            double _DebitEquivalent2Total = 0;
            double _CreditTotal = 0;
            double _CreditEquivalentTotal = 0;
            double _CreditEquivalent2Total = 0;

            //20190707 增加排序
            finalTable.DefaultView.Sort = "Transaction date ASC, OA_TransactionsID ASC, OA_EntriesID ASC";
            // ToTable turns the sorted view into a new table, so the pass below walks rows in
            // date, transaction and entry order and takes row 0 of that order as the starting
            // balance.
            finalTable = finalTable.DefaultView.ToTable();

            // Each starting balance is net debit minus credit; stock takes only its balance
            // column. Example: Debit balance 100 and Credit balance 30 start _DebitBalance at 70.
            _DebitBalance = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(finalTable.Rows[0]["Debit balance"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(finalTable.Rows[0]["Credit balance"].ToString(), 8), 8);
            _DebitEquivalentBalance = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(finalTable.Rows[0]["Debit equivalent balance"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(finalTable.Rows[0]["Credit equivalent balance"].ToString(), 8), 8);
            _DebitEquivalent2Balance = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(finalTable.Rows[0]["Debit equivalent2 balance"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(finalTable.Rows[0]["Credit equivalent2 balance"].ToString(), 8), 8);
            _StockBalance = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(finalTable.Rows[0]["Stock balance"].ToString(), 8), 8);

            // From row 1 on, each non-delayed row moves the running balances by its debit minus
            // credit amounts, while delayed rows only receive the current balance. Example:
            // starting at 70, a row with Debit amount 20 and Credit amount 50 brings it to 40.
            for (int i = 1; i < finalTable.Rows.Count; i++)
            {
                item = finalTable.Rows[i];
                if (item["Delay"].ToString() != "True")
                {
                    _DebitBalance += Math.Round(MyDORVOTRO_Tools.GetDoubleValue(item["Debit amount"].ToString(), 8)
                        - MyDORVOTRO_Tools.GetDoubleValue(item["Credit amount"].ToString(), 8), 8);
                    _DebitEquivalentBalance += Math.Round(MyDORVOTRO_Tools.GetDoubleValue(item["Debit equivalent"].ToString(), 8)
                        - MyDORVOTRO_Tools.GetDoubleValue(item["Credit equivalent"].ToString(), 8), 8);
                    _DebitEquivalent2Balance += Math.Round(MyDORVOTRO_Tools.GetDoubleValue(item["Debit equivalent2"].ToString(), 8)
                        - MyDORVOTRO_Tools.GetDoubleValue(item["Credit equivalent2"].ToString(), 8), 8);
                    _StockBalance += Math.Round(MyDORVOTRO_Tools.GetDoubleValue(item["Debit stock"].ToString(), 8)
                        - MyDORVOTRO_Tools.GetDoubleValue(item["Credit stock"].ToString(), 8), 8);
                }

                // A positive balance goes to the debit column and nulls the credit column. Zero or
                // a negative balance goes to the credit column as a positive figure; for example,
                // -10 is written as Credit balance 10 with Debit balance null.
                if (_DebitBalance > 0)
                {
                    item["Debit balance"] = _DebitBalance;
                    item["Credit balance"] = DBNull.Value;
                }
                else
                {
                    item["Credit balance"] = -_DebitBalance;
                    item["Debit balance"] = DBNull.Value;
                }

                if (_DebitEquivalentBalance > 0)
                {
                    item["Debit equivalent balance"] = _DebitEquivalentBalance;
                    item["Credit equivalent balance"] = DBNull.Value;
                }
                else
                {
                    item["Credit equivalent balance"] = -_DebitEquivalentBalance;
                    item["Debit equivalent balance"] = DBNull.Value;
                }

                if (_DebitEquivalent2Balance > 0)
                {
                    item["Debit equivalent2 balance"] = _DebitEquivalent2Balance;
                    item["Credit equivalent2 balance"] = DBNull.Value;
                }
                else
                {
                    item["Credit equivalent2 balance"] = -_DebitEquivalent2Balance;
                    item["Debit equivalent2 balance"] = DBNull.Value;
                }

                // Stock balance is written with its sign, without a debit and credit split.
                item["Stock balance"] = _StockBalance;

                // Totals add up only non-delayed rows from row 1 on, so the amounts of the
                // combined opening row are not counted.
                if (item["Delay"].ToString() != "True")
                {
                    _DebitTotal += Math.Round(MyDORVOTRO_Tools.GetDoubleValue(item["Debit amount"].ToString(), 8), 8);
                    _DebitEquivalentTotal += Math.Round(MyDORVOTRO_Tools.GetDoubleValue(item["Debit equivalent"].ToString(), 8), 8);
                    _DebitEquivalent2Total += Math.Round(MyDORVOTRO_Tools.GetDoubleValue(item["Debit equivalent2"].ToString(), 8), 8);

                    _CreditTotal += Math.Round(MyDORVOTRO_Tools.GetDoubleValue(item["Credit amount"].ToString(), 8), 8);
                    _CreditEquivalentTotal += Math.Round(MyDORVOTRO_Tools.GetDoubleValue(item["Credit equivalent"].ToString(), 8), 8);
                    _CreditEquivalent2Total += Math.Round(MyDORVOTRO_Tools.GetDoubleValue(item["Credit equivalent2"].ToString(), 8), 8);
                }              
            }

            // The closing row is added after sorting, so it stays last. Its balances follow the
            // same sign rule, but the unused side keeps the new row's null default.
            DataRow _finalItem = finalTable.NewRow();

            if (_DebitBalance > 0)
            {
                _finalItem["Debit balance"] = _DebitBalance;
            }
            else
            {
                _finalItem["Credit balance"] = -_DebitBalance;
            }

            if (_DebitEquivalentBalance > 0)
            {
                _finalItem["Debit equivalent balance"] = _DebitEquivalentBalance;
            }
            else
            {
                _finalItem["Credit equivalent balance"] = -_DebitEquivalentBalance;
            }

            if (_DebitEquivalent2Balance > 0)
            {
                _finalItem["Debit equivalent2 balance"] = _DebitEquivalent2Balance;
            }
            else
            {
                _finalItem["Credit equivalent2 balance"] = -_DebitEquivalent2Balance;
            }

            _finalItem["Stock balance"] = _StockBalance;

            _finalItem["Debit amount"] = _DebitTotal;
            _finalItem["Debit equivalent"] = _DebitEquivalentTotal;
            _finalItem["Debit equivalent2"] = _DebitEquivalent2Total;

            _finalItem["Credit amount"] = _CreditTotal;
            _finalItem["Credit equivalent"] = _CreditEquivalentTotal;
            _finalItem["Credit equivalent2"] = _CreditEquivalent2Total;

            // These fixed values mark the summary row: Correspondent account is "Final", SortType
            // is 2, and the row is neither delayed nor a main entry.
            _finalItem["Main entry"] = false;
            _finalItem["Correspondent account"] = "Final";
            _finalItem["Delay"] = false;
            _finalItem["Documental confirm"] = false;
            _finalItem["SortType"] = 2;

            finalTable.Rows.Add(_finalItem);

            return finalTable;
        }
    }
    #endregion FixedAssetsStatement

}
