/*
 * Loads and edits item sale prices, one price per item and sale price type. For lists,
 * ListFillData stores the database and the filter, then ListRefresh calls PreAction to load the
 * view's field definitions and the open sale price types. It builds an item query with one price
 * column and one currency column per type, and FillSalePrices copies each stored price into the
 * matching item row. For a single price, Get looks up the row for an item and a type description
 * and sets UpdateAction, and Update then inserts, updates or deletes that row. Update depends on
 * the query Get built and on the database reference Get stored, and the currency setters need that
 * reference too.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Runtime.InteropServices;
using GalmeBex;

namespace OA_BusinessObject
{
    /// <summary>
    /// ComVisible(true) makes this public class and its public members reachable from COM clients.
    /// </summary>
    [ComVisible(true)]
    public class SalePrices
    {       
        #region Globals
        /// <summary>
        /// Set by ListFillData, and by Get when it is given a non-null database. The list queries,
        /// Get, Update, the permission checks, the error logging and both currency setters read it,
        /// so it must be set before any of them run.
        /// </summary>
        private DataBase ActiveDatabase;
        private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
        /// <summary>
        /// Empty table passed to each IsActionEnable call in Update; nothing in this class fills
        /// it.
        /// </summary>
        private DataTable DataTable_ = new DataTable();
        /// <summary>
        /// PreAction replaces it with the open sale price types ordered by OA_SalePriceTypesID.
        /// InsertResultFieldsIntoItemsView adds two list columns for each row, in that order.
        /// </summary>
        public DataTable SalePriceTypes = new DataTable();
        /// <summary>
        /// PreAction fills it with the OA_ViewFields rows defined for ViewName, ordered by
        /// SequenceNumber. Its row count becomes BaseTableColumnsCount.
        /// </summary>
        public DataTable ItemsList = new DataTable();
        /// <summary>
        /// The list reads items through ViewName and checks read permission with TableName and
        /// ViewName. IDFieldName is the key column for list reads and single-record
        /// synchronization.
        /// </summary>
        public string ViewName = "ViewOA_Items", TableName = "OA_Items", IDFieldName = "OA_ItemsID";

        /// <summary>
        /// Get sets it to ActionType_Addnew when no price row exists for the item and description,
        /// and to ActionType_Update when one does. Update uses it to choose between INSERT and
        /// UPDATE.
        /// </summary>
        public ActionTypeENUM UpdateAction;
        /// <summary>
        /// Get loads it from the Sale price column, or resets it to 0 when no row exists. Update
        /// stores a negative value as 0, and a 0 price with no currency deletes the row.
        /// </summary>
        public double SalePrice;

        /// <summary>
        /// Comes from the existing price row or, for a new price, from the OA_SalePriceTypes row
        /// whose Description matches. It stays 0 when neither is found, and the INSERT writes it as
        /// it is.
        /// </summary>
        private int OA_SalePriceTypesID;

        /// <summary>
        /// Key of the loaded OA_SalePrices row. Get resets it to 0 and sets it only when a row
        /// exists, so 0 means a new price. Update's DELETE and UPDATE statements target this key.
        /// </summary>
        private int _ID;
        public int ID
        {
            get { return _ID; }
        }

        private int _OA_CurrenciesID;
        public int OA_CurrenciesID
        {
            get { return _OA_CurrenciesID; }
            set
            {
                // Any value below 1 clears both the ID and the currency name without querying the
                // database.
                if (value < 1)
                {
                    _OA_CurrenciesID = 0;
                    _Currency = "";
                }
                else
                {
                    DataTable Tbl = new DataTable();
                    // The lookup runs on ActiveDatabase, so Get or ListFillData must have run
                    // first; the integer is placed directly into the SQL text.
                    MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [Currency] FROM [OA_Currencies] WHERE [OA_CurrenciesID]=" + value.ToString(),Tbl, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                    // Only a matching currency changes the fields, which keeps the ID and the name
                    // consistent. For an unknown ID the previous pair stays and error 51190 is
                    // logged with the ID.
                    if (Tbl.Rows.Count > 0)
                    {
                        _OA_CurrenciesID = value;
                        _Currency = Tbl.Rows[0]["Currency"].ToString();
                    }
                    else
                    {
                        if (value != 0)
                        { 
                            ActiveDatabase.ErrorAdd(
                                51190,
                                "",
                                "[OA_CurrenciesID]=" + value.ToString(),
                                MyDORVOTRO_Tools.ErrorCommand,
                                ErrorTypeENUM.ErrorType_Error,
                                System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                                this.GetType().Name,
                                "set property",
                                "DORVOTRO_Accounting",
                                0);
                        }
                    }
                }
            }
        }

        private string _Currency;
        public string Currency
        {
            get { return _Currency; }
            set
            {
                // A blank or whitespace-only name clears both fields; a null value throws at Trim.
                if (value.Trim() == "")
                {
                    _OA_CurrenciesID = 0;
                    _Currency = "";
                }
                else
                {
                    DataTable Tbl = new DataTable();
                    // Single quotes are doubled inside the N'' Unicode literal, so the value ab'c
                    // is sent as N'ab''c'.
                    MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_CurrenciesID] FROM [OA_Currencies] WHERE [Currency]=N'" + value.Replace("'","''") + "'", Tbl, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                    if (Tbl.Rows.Count > 0)
                    {
                        // The ID comes from the first matching row, while the stored name is the
                        // value exactly as passed, untrimmed.
                        int i = MyDORVOTRO_Tools.GetIntValue(Tbl.Rows[0]["OA_CurrenciesID"].ToString());
                        _OA_CurrenciesID = i;
                        _Currency = value;
                    }
                    else
                    {
                        if (value.Trim() != "")
                        {
                            // As in the ID setter, an unknown name leaves the previous pair in
                            // place and logs error 51190 with the name.
                            ActiveDatabase.ErrorAdd(
                                51190,
                                "",
                                "[Currency]=" + value.ToString(),
                                MyDORVOTRO_Tools.ErrorCommand,
                                ErrorTypeENUM.ErrorType_Error,
                                System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                                this.GetType().Name,
                                "set property",
                                "DORVOTRO_Accounting",
                                0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recomputed on each list build from ItemsList; callers can read it after ListFillData or
        /// ListRefresh.
        /// </summary>
        public int BaseTableColumnsCount;

        #region Private Globals
        private Tools BOTools = new Tools();

        /// <summary>
        /// Item key and type description remembered by Get. Update uses OA_ItemsID in the INSERT
        /// and as the record reference it passes to RunSQLCommand.
        /// </summary>
        private int OA_ItemsID;
        private int SalePriceType;
        private string Description;

        public DataSet ListDataSet;
        /// <summary>
        /// Two-slot list query: slot 0 reads the items view and slot 1 reads ViewOA_SalePrices.
        /// Each ListFillData call rebuilds it.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        /// <summary>
        /// ReadDataFromDatabase fills it in the same slot order.
        /// </summary>
        private DataTable[] WorkingDataTableForList;
        /// <summary>
        /// Adapters passed by reference to the list reads and the PreAction read, one for SQL
        /// Server and one for SQL Server Compact.
        /// </summary>
        private SqlDataAdapter DBSqlDataAdapter;
        private SqlCeDataAdapter DBCeSqlCeDataAdapter;

        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MeasureMySaveDataToDatabaseForList;
        private DataTable[] MeasureWorkingDataTableForList;

        /// <summary>
        /// Two-slot PreAction query: slot 0 holds the view field definitions and slot 1 the open
        /// sale price types.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForPreList;
        private DataTable[] WorkingDataTableForPreList;

        /// <summary>
        /// Query built by Get and re-run unchanged by Update. It is allocated on the first Get
        /// only.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        private DataTable[] WorkingDataTable;


        /// <summary>
        /// Passed to DB_RollbackTransaction when PreAction's read fails.
        /// </summary>
        private bool IsExternalDBTransaction;
        private bool SecondSetValue;
        #endregion
        #endregion

        #region Get DataTable
        // GetDataTable
        public DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            // The bool result is dropped. A failed refresh returns either this empty new table,
            // when PreAction failed, or the zero-row table from ListRefresh's fallback read.
            DataTable ListTable = new DataTable();
            ListFillData(pActiveDataBase, ref ListTable, SELECT_TOP_RecordsCount, Filter_String, SORT_String);
            return ListTable;
        }

        // GetDataTable(List)
        public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            // Stores the database for all later calls, including Update and the currency setters,
            // then rebuilds the list query. ListRefresh cannot run before this.
            ActiveDatabase = pActiveDataBase;

            MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[2];
            WorkingDataTableForList = new DataTable[2];
            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            // ListRefresh replaces this WHERE string with the permission-based one, but
            // SELECT_TOP_RecordsCount stays in force.
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

            return ListRefresh(ref ListDataTable, Filter_String, SORT_String);
        }
        #endregion

        #region ListRefresh
        // Get List
        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String)
        {
            // View fields and price types are reloaded on every refresh, so types added or closed
            // since the last call change the set of columns.
            if (!PreAction()) return false;
            
            // The generated view SQL is wrapped as a derived table aliased with ViewName. Column
            // references qualified by the view name then resolve against it, including the added
            // price columns.
            MySaveDataToDatabaseForList[0].SQL_SELECT_String = "SELECT * FROM(" + InsertResultFieldsIntoItemsView() + ") AS [" + ViewName + "] ";
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;

            // Without read permission the WHERE string is 1=2, which returns no rows but still
            // gives the table its columns. Otherwise GetViewPermission builds the WHERE string
            // from the caller's filter.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            else
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String, -1);
            // No WHERE string is set for slot 1, which is ordered by item and then type;
            // FillSalePrices relies on the item ordering.
            MySaveDataToDatabaseForList[1].TableName = "ViewOA_SalePrices";
            MySaveDataToDatabaseForList[1].ORDERBY_String = "[OA_ItemsID],[OA_SalePriceTypesID]";

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1,
                MySaveDataToDatabaseForList,
                WorkingDataTableForList,
                ActiveDatabase.DBCeConnection,
                ref DBCeSqlCeDataAdapter,
                ActiveDatabase.oCeTrans,
                ActiveDatabase.DBConnection,
                ref DBSqlDataAdapter,
                ActiveDatabase.oTrans,
                ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(
                    MyDORVOTRO_Tools.ErrorNumber,
                    "Can not get data!",
                    MyDORVOTRO_Tools.ErrorDescription,
                    MyDORVOTRO_Tools.ErrorCommand,
                    ErrorTypeENUM.ErrorType_Error,
                    System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                    this.GetType().Name,
                    "ListRefresh",
                    "DORVOTRO_Accounting",
                    0);

                // Fallback read with 1=2 and no ordering, so the caller still receives a zero-row
                // table with the expected columns.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1,
                    MySaveDataToDatabaseForList,
                    WorkingDataTableForList,
                    ActiveDatabase.DBCeConnection,
                    ref DBCeSqlCeDataAdapter,
                    ActiveDatabase.oCeTrans,
                    ActiveDatabase.DBConnection,
                    ref DBSqlDataAdapter,
                    ActiveDatabase.oTrans,
                    ActiveDatabase.CommandTimeout);
                // The assignment is wrapped so it cannot throw past the false return.
                try { ListDataTable = WorkingDataTableForList[0]; }
                catch { }
                return false;
            }
            ListDataTable = WorkingDataTableForList[0];
            // The per-type price columns are filled from slot 1 only after a successful read.
            FillSalePrices(ref ListDataTable, WorkingDataTableForList[1]);

            return true;
        }

        // FillSalePrices
        private void FillSalePrices(ref DataTable ListDataTable, DataTable SalePricesDataTable)
        {
            // Rows holds references into ListDataTable sorted by OA_ItemsID, so writing into them
            // changes the caller's table.
            DataRow[] Rows = ListDataTable.Select("", "OA_ItemsID");
            int x = 0;
            for (int i = 0; i < SalePricesDataTable.Rows.Count; i++)
            {
                // Both sequences are ordered by OA_ItemsID, so x carries the last matched index
                // into the next lookup. For example, item 7 with a Retail price and a Wholesale
                // price matches the same row index twice.
                int y = MyDORVOTRO_Tools.FindInDataTable(Rows, "OA_ItemsID", SalePricesDataTable.Rows[i]["OA_ItemsID"].ToString(), x, false);
                // A price row whose item is not in the list is skipped, for example when
                // permission or the TOP count left that item out.
                if (y > -1)
                {
                    DataRow RuleRow = SalePricesDataTable.Rows[i];
                    DataRow ItemRow = Rows[y];

                    // Writes the price into the column named by the type's Description and the
                    // currency into the matching $ column. The empty catch drops prices whose
                    // Description has no column, such as those of a closed type.
                    try
                    {
                        ItemRow[MyDORVOTRO_Tools.GetStringValue(RuleRow["Description"].ToString())] = MyDORVOTRO_Tools.GetDoubleValue(RuleRow["Sale price"].ToString(),8);
                        ItemRow["$" + MyDORVOTRO_Tools.GetStringValue(RuleRow["Description"].ToString())] = MyDORVOTRO_Tools.GetStringValue(RuleRow["Currency"].ToString());
                    }
                    catch { };
                    x = y;
                }
            }
        }
        #endregion ListRefresh

        #region PreAction
        // PreAction
        private bool PreAction()
        {
            // Rebuilt on every call, so no query settings carry over between refreshes.
            MySaveDataToDatabaseForPreList = new DORVOTRO_Tools.SaveDataToDatabasestruct[2];
            WorkingDataTableForPreList = new DataTable[2];

            MySaveDataToDatabaseForPreList[0].TableName = "OA_ViewFields";
            MySaveDataToDatabaseForPreList[0].ID_FieldName = "OA_ViewFieldsID";
            // Selects the field definitions of ViewName through the OA_Views lookup, with quotes
            // doubled for the N'' literal.
            MySaveDataToDatabaseForPreList[0].WHERE_String = "WHERE OA_ViewsID IN (SELECT [OA_ViewsID] FROM [OA_Views] WHERE [ViewName] =N'" + ViewName.Replace("'", "''") + "')";
            MySaveDataToDatabaseForPreList[0].ORDERBY_String = "[SequenceNumber]";
            
            MySaveDataToDatabaseForPreList[1].TableName = "ViewOA_SalePriceTypes";
            MySaveDataToDatabaseForPreList[1].ORDERBY_String = "[Sale price type],[Description]";
            // Types whose Is closed is set to a nonzero value get no list columns.
            MySaveDataToDatabaseForPreList[1].WHERE_String = "[ViewOA_SalePriceTypes].[Is closed] IS NULL OR [ViewOA_SalePriceTypes].[Is closed]=0";
            // This later assignment is the ordering in effect, so the price columns follow
            // OA_SalePriceTypesID.
            MySaveDataToDatabaseForPreList[1].ORDERBY_String = "[OA_SalePriceTypesID]";

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1,
                MySaveDataToDatabaseForPreList,
                WorkingDataTableForPreList,
                ActiveDatabase.DBCeConnection,
                ref DBCeSqlCeDataAdapter,
                ActiveDatabase.oCeTrans,
                ActiveDatabase.DBConnection,
                ref DBSqlDataAdapter,
                ActiveDatabase.oTrans,
                ActiveDatabase.CommandTimeout))
            {
                // On a failed read the transaction is rolled back through DB_RollbackTransaction
                // before the error is logged.
                MyDORVOTRO_Tools.DB_RollbackTransaction(
                    IsExternalDBTransaction,
                    ActiveDatabase.isDBCompactEdition,
                    ref ActiveDatabase.oCeTrans,
                    ref ActiveDatabase.oTrans);

                ActiveDatabase.ErrorAdd(
                    MyDORVOTRO_Tools.ErrorNumber,
                    "Can not get data!",
                    MyDORVOTRO_Tools.ErrorDescription,
                    MyDORVOTRO_Tools.ErrorCommand,
                    ErrorTypeENUM.ErrorType_Error,
                    System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                    this.GetType().Name,
                    "ListRefresh",
                    "DORVOTRO_Accounting",
                    0);

                return false;
            }

            // Only a successful read replaces ItemsList and SalePriceTypes; after a failure the
            // previous tables stay.
            ItemsList = WorkingDataTableForPreList[0];
            SalePriceTypes = WorkingDataTableForPreList[1];

            return true;
        }
        #endregion PreAction

        // InsertResultFieldsIntoItemsView
        private string InsertResultFieldsIntoItemsView()
        {
            // Records the number of view fields in ItemsList before the price columns are added, so callers
            // can tell base columns from the added price columns.
            BaseTableColumnsCount = ItemsList.Rows.Count;

            string Result = "";
            string ColumnName = "";
            // For an open type with Description Retail, this appends ,[OA_Items].[FieldDouble] AS
            // [Retail],[OA_Items].[FieldCurrency] AS [$Retail]. Doubling ] keeps a description
            // such as A]B a valid bracketed name.
            foreach (DataRow SalePriceInfo in SalePriceTypes.Rows)
            {
                    ColumnName = SalePriceInfo["Description"].ToString();
                    Result = Result+",[" + TableName+ "].[FieldDouble] AS ["+ColumnName.Replace("]", "]]")+"]";
                    Result = Result + ",[" + TableName + "].[FieldCurrency] AS [$" + ColumnName.Replace("]", "]]") + "]";
            }
            // ConstructSQLForView receives these extra columns together with the field
            // definitions. For items that have a price of a given type, FillSalePrices later
            // overwrites the matching columns in memory.
            return MyDORVOTRO_Tools.ConstructSQLForView(TableName, IDFieldName, WorkingDataTableForPreList[0], ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, Result);
        }

        // ListSynchronizeOneRecord
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {
            // Refreshes the single row whose key equals ID_Values, using the database and ViewName
            // passed in and the class's IDFieldName. PreAction and FillSalePrices are not run
            // here.
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }

        #region Get
        // Get
        public bool Get(DataBase pActiveDataBase, int pOA_ItemsID, string pDescription)
        {
            // A null database keeps the one stored earlier, so later calls to Get can omit it.
            if (pActiveDataBase != null)
                ActiveDatabase = pActiveDataBase;

            // Read permission is checked on OA_SalePrices against ViewName, the items view.
            // Without it nothing is loaded and the previous state stays.
            if (!ActiveDatabase.IsTableReadable("OA_SalePrices", ViewName))
                return false;

            // Allocated once and then kept, because Update re-runs this same query.
            if (MySaveDataToDatabase == null)
            {
                MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[2];
                WorkingDataTable = new DataTable[2];
            }
            // Cleared before the read so that a failed or empty read never keeps the key of an
            // earlier price.
            _ID = 0;
            OA_ItemsID = pOA_ItemsID;
            Description = pDescription;

            MySaveDataToDatabase[0].TableName = "ViewOA_SalePrices";
            MySaveDataToDatabase[0].ID_FieldName = "OA_SalePricesID";
            // Slot 0 finds the item's price for the type description. Quotes are doubled, so the
            // description a'b is sent as N'a''b'.
            MySaveDataToDatabase[0].WHERE_String = "WHERE [ViewOA_SalePrices].[OA_ItemsID]=" + OA_ItemsID + " AND ";
            MySaveDataToDatabase[0].WHERE_String += "[ViewOA_SalePrices].[Description] =N'" + pDescription.Replace("'", "''") + "'";
            MySaveDataToDatabase[0].ViewForPermission = "ViewOA_SalePrices";
            MySaveDataToDatabase[0].TableIsNotForUpdate = true;

            // Slot 1 looks up the price type by description. Its result is used only when the item
            // has no price row yet.
            MySaveDataToDatabase[1].TableName = "OA_SalePriceTypes";
            MySaveDataToDatabase[1].SQL_SELECT_String = "SELECT [OA_SalePriceTypesID] FROM [OA_SalePriceTypes]";
            MySaveDataToDatabase[1].WHERE_String = "WHERE [Description] =N'" + pDescription.Replace("'", "''") + "'";
            MySaveDataToDatabase[1].TableIsNotForUpdate = true;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1,
                MySaveDataToDatabase,
                WorkingDataTable,
                ActiveDatabase.DBCeConnection,
                ActiveDatabase.oCeTrans,
                ActiveDatabase.DBConnection,
                ActiveDatabase.oTrans,
                ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(
                    MyDORVOTRO_Tools.ErrorNumber,
                    "Can not get data!",
                    MyDORVOTRO_Tools.ErrorDescription,
                    MyDORVOTRO_Tools.ErrorCommand,
                    ErrorTypeENUM.ErrorType_Error,
                    System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                    this.GetType().Name,
                    "GetProperties",
                    "DORVOTRO_Accounting",
                    0);
                return false;
            }
            // Resets the loaded values so a new price starts at 0 with no currency.
            OA_SalePriceTypesID = 0;
            SalePrice = 0;
            _OA_CurrenciesID = 0;
            _Currency = "";
            // With no price row, Update will INSERT. If no type matches the description either,
            // OA_SalePriceTypesID stays 0.
            if (WorkingDataTable[0].Rows.Count == 0)
            {
                UpdateAction = ActionTypeENUM.ActionType_Addnew;
                if (WorkingDataTable[1].Rows.Count != 0)
                {
                    OA_SalePriceTypesID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[1].Rows[0][0].ToString());
                }
            }
            // With a price row, the values come from its first row, and Update will issue an
            // UPDATE against its OA_SalePricesID.
            if (WorkingDataTable[0].Rows.Count != 0)
            {
                _ID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[0].Rows[0]["OA_SalePricesID"].ToString());
                OA_SalePriceTypesID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[0].Rows[0]["OA_SalePriceTypesID"].ToString());
                SalePrice = MyDORVOTRO_Tools.GetDoubleValue(WorkingDataTable[0].Rows[0]["Sale price"].ToString(),8);
                _OA_CurrenciesID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[0].Rows[0]["OA_CurrenciesID"].ToString());
                _Currency = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[0].Rows[0]["Currency"].ToString());
                UpdateAction = ActionTypeENUM.ActionType_Update;
            }
            return true;
        }
        #endregion Get

        #region Update
        /// <summary>
        /// Must follow a successful Get, because it re-runs Get's query and relies on the
        /// ActiveDatabase, _ID, OA_ItemsID and UpdateAction that Get set.
        /// </summary>
        public bool Update()
        {

            // Without a managerial accounting license, error 51214 is logged and nothing is
            // written.
            if (ActiveDatabase.LicenseManagerialAccounting == 0)
            {
                ActiveDatabase.ErrorAdd(
                    51214,
                    "",
                    "You can not use this object.",
                    "",
                    ErrorTypeENUM.ErrorType_Error,
                    System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                    this.GetType().Name,
                    "ListRefresh",
                    "DORVOTRO_Accounting",
                    0);

                return false;
            }

            // Re-reads Get's query before writing; a failed read stops the save before any write.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1,
                MySaveDataToDatabase,
                WorkingDataTable,
                ActiveDatabase.DBCeConnection,
                ActiveDatabase.oCeTrans,
                ActiveDatabase.DBConnection,
                ActiveDatabase.oTrans,
                ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(
                    MyDORVOTRO_Tools.ErrorNumber,
                    "Can not get data!",
                    MyDORVOTRO_Tools.ErrorDescription,
                    MyDORVOTRO_Tools.ErrorCommand,
                    ErrorTypeENUM.ErrorType_Error,
                    System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                    this.GetType().Name,
                    "GetProperties",
                    "DORVOTRO_Accounting",
                    0);
                return false;
            }
            // A negative price is stored as 0, so -5 with a currency set is saved as price 0 with
            // that currency.
            if (SalePrice < 0)
                SalePrice = 0;

            // A zero price with no currency means removal, which requires delete permission on the
            // items view. After a Get that found no row, _ID is 0 and the DELETE targets ID 0.
            if (SalePrice == 0 && _OA_CurrenciesID==0)
            {
                if (!ActiveDatabase.IsActionEnable(ActionTypeENUM.ActionType_Delete, ViewName, TableName, DataTable_))
                    return false;
                MyDORVOTRO_Tools.RunSQLCommand("DELETE [OA_SalePrices] WHERE [OA_SalePricesID]=" + _ID,
                            ActiveDatabase.DBCeConnection,
                            ActiveDatabase.DBConnection,
                            ActiveDatabase.CommandTimeout,
                            true,
                            ActiveDatabase.oCeTrans,
                            ActiveDatabase.oTrans,
                            ActiveDatabase.OA_UsersID,
                            "BO_SalePrices", "OA_SalePrices", this.OA_ItemsID);
                return true;
            }

            // Add and update permission is checked against ViewOA_SalePrices and OA_SalePrices,
            // unlike the delete check above.
            if (!ActiveDatabase.IsActionEnable(UpdateAction, "ViewOA_SalePrices", "OA_SalePrices", DataTable_))
                return false; 

            if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
            {
                // A currency ID of 0 is written as NULL, and SQLNumber formats the price for the
                // SQL text. The call also receives the user ID, the object and table names and the
                // item ID.
                if (!MyDORVOTRO_Tools.RunSQLCommand("INSERT INTO [OA_SalePrices] (OA_ItemsID,OA_SalePriceTypesID,SalePrice,OA_CurrenciesID) "+
                        "VALUES(" + OA_ItemsID + "," + OA_SalePriceTypesID + "," + MyDORVOTRO_Tools.SQLNumber(SalePrice.ToString()) +","+(_OA_CurrenciesID==0?"NULL":_OA_CurrenciesID.ToString())+")",
                        ActiveDatabase.DBCeConnection,
                        ActiveDatabase.DBConnection,
                        ActiveDatabase.CommandTimeout,
                        true,
                        ActiveDatabase.oCeTrans,
                        ActiveDatabase.oTrans,
                        ActiveDatabase.OA_UsersID,
                        "BO_SalePrices", "OA_SalePrices", this.OA_ItemsID))
                    return false;
            }
            else if (UpdateAction == ActionTypeENUM.ActionType_Update)
            {
                 // Changes only the price and the currency on the row with _ID; the item and the
                 // type stay as stored.
                 if (!MyDORVOTRO_Tools.RunSQLCommand("UPDATE [OA_SalePrices] Set SalePrice = "+MyDORVOTRO_Tools.SQLNumber(SalePrice.ToString())+",OA_CurrenciesID = "+(_OA_CurrenciesID==0?"NULL":_OA_CurrenciesID.ToString())+" WHERE [OA_SalePricesID]=" + _ID,
                        ActiveDatabase.DBCeConnection,
                        ActiveDatabase.DBConnection,
                        ActiveDatabase.CommandTimeout,
                        true,
                        ActiveDatabase.oCeTrans,
                        ActiveDatabase.oTrans,
                        ActiveDatabase.OA_UsersID,
                        "BO_SalePrices", "OA_SalePrices", this.OA_ItemsID))
                    return false;
            }
            
            // This returns true once the command has succeeded.
            return true;
        }
        #endregion Update
    }
}
