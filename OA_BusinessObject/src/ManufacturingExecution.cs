/*
 * Loads, edits, saves and deletes one manufacturing-execution record: a header row in
 * OA_Transactions plus its material rows in OA_ManagerialEntries. It also posts the accounting
 * entries for every execution of an order and spreads material costs onto the products made. Get,
 * GetByID, AddNew and Delete all pass through GetProperties. GetProperties builds a
 * SaveDataToDatabasestruct array, reads every slot and attaches change handlers to the material
 * view. Update then writes the fields back, maps the view into the updatable table and saves
 * inside a database transaction. CreateTransaction walks an order's executions through the shared
 * BOTransaction and fills three in-memory cost tables. An entry method must set ActiveDatabase
 * before any property setter runs, and once the stored row has HasEntries set, setters and
 * material edits are refused.
 */
using System;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using GalmeBex;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Reflection;

namespace OA_BusinessObject
{
    /// <summary>
    /// Exposed to COM callers. Property setters and the table event handlers query the database
    /// through ActiveDatabase, so Get, GetByID, AddNew, Delete, ListFillData or CreateTransaction
    /// has to run first to supply the DataBase.
    /// </summary>
    [ComVisible(true)]
    public class ManufacturingExecution
    {
        /// <summary>
        /// Matched against the [GUID] column of OA_TransactionTypes by
        /// GetTransactionTypeForManufacturingExecution to find the transaction type id stamped on
        /// each saved header row; the value is only compared, never parsed.
        /// </summary>
        private string GUID = "B5D522B1-79EE-432C-BAB3-FA42A677128E";
        private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();

        /// <summary>
        /// After GetProperties this is WorkingDataTable[0], the single OA_Transactions row that
        /// SetProperties fills field by field; Update and SetProperties index Rows[0] directly, so
        /// a load must have produced that row.
        /// </summary>
        private DataTable DataTable_ = new DataTable();                                                         //...dla OA_Transactions
        /// <summary>
        /// Editable material list (WorkingDataTable[2], read-only for saving). GetProperties hooks
        /// OnColumnChanging, OnTableNewRow and OnRowDeleting to it, and
        /// Fill_ManufacturingExecutionBOMDataTable copies its rows into the updatable table before
        /// each save.
        /// </summary>
        public DataTable ManufacturingExecutionBOMView = new DataTable();
        /// <summary>
        /// Used by GetProperties to create and save a new execution order when AddNew receives -1,
        /// or receives 0 and the user has no earlier order.
        /// </summary>
        private ManufacturingExecutionOrder myManufacturingExecutionOrder = new ManufacturingExecutionOrder();
        /// <summary>
        /// One shared Transaction instance. Every Get call overwrites its state, so the cost
        /// methods reload it for each transaction they post, clear or delete.
        /// </summary>
        public Transaction BOTransaction = new Transaction();
        public Account MyAccount = new Account();
        private DataTable ManufacturingExecutionView = new DataTable();
        /// <summary>
        /// The updatable OA_ManagerialEntries rows (WorkingDataTable[1]); its column names differ
        /// from the view's, for example Quantity here versus "Used quantity" there, and
        /// Fill_ManufacturingExecutionBOMDataTable performs that mapping.
        /// </summary>
        public DataTable ManufacturingExecutionBOMDataTable = new DataTable();
        /// <summary>
        /// Transactions of the order being costed (first result set of CreateTransaction), kept so
        /// the positive-quantity rows can be selected again after the costs are distributed.
        /// </summary>
        private DataTable ExecutDt = new DataTable();
        /// <summary>
        /// Comes straight from the fourth CreateTransaction query; its three placeholder columns
        /// are zeroed and then filled by FillCostDrivertDt and FillProductCosts.
        /// </summary>
        private DataTable CostDrivertDt = new DataTable();  // koszty z wykorzystaniem kalkulacyjnych właściwości kosztoridów
        /// <summary>
        /// Built in memory by CreateProductCost with one row per product item id, filled by
        /// SaveProductCost and AccumulateProductQuantity.
        /// </summary>
        private DataTable ProductCostDt = new DataTable();  // wytworzone artykuły użyte do przemieszczeń magazynowych
        /// <summary>
        /// Built in memory by CreateMaterialCosts with one row per material item id;
        /// SaveMaterialCost sums "Total prime cost" and FillTotalCoefficient sums "Total
        /// coefficient".
        /// </summary>
        private DataTable MaterialCostDt = new DataTable();  // koszty materiałów
        /// <summary>
        /// WorkingDataTable[3]; on AddNew its first row supplies the default cost centre when none
        /// was given.
        /// </summary>
        public DataTable ParametersView = new DataTable();
        /// <summary>
        /// Set by GetProperties and read by Update for the permission check and the save mode;
        /// RealDelete forces it to Delete.
        /// </summary>
        public ActionTypeENUM UpdateAction;

        /// <summary>
        /// Column list for the header slot in GetProperties; the WHERE clause on the ID is added
        /// separately. Every column that SetProperties assigns on DataTable_.Rows[0] has to appear
        /// here, otherwise that assignment has no column to write to.
        /// </summary>
        private string SQLSelectForUpdate =
                " SELECT " +
                " [OA_TransactionsID]," +
                " [OA_TransactionTypesID]," +
                " [TransactionDate]," +
                " [IsStartBalance]," +
                " [Comment]," +
                " [OA_CostCentreID]," +
                " [OA_ItemsID]," +
                " [OA_StockUnitsID]," +
                " [OA_ManufacturingExecutionOrderID]," +
                " [Quantity]," +
                " [HasEntries]," +
                " [DocumentalConfirm]," +
                " [Delay]," +
                " [OA_UsersID]," +
                " [OA_DepartmentsID]," +
                " [CreateDate]," +
                " [LastUpdateDate] " +
                " FROM [OA_Transactions]"
            ;
        /// <summary>
        /// View used for read permission, list queries and the per-record display data.
        /// </summary>
        public string ViewName = "ViewOA_ManufacturingExecution";
        public string TableName = "OA_Transactions";
        /// <summary>
        /// Key of the header table; the material rows and the BOM view carry the same column to
        /// link back to their header.
        /// </summary>
        public string IDFieldName = "OA_TransactionsID";

        //-------------------------------------------
        // Powiązane obiekty
        private DataBase ActiveDatabase;
        /// <summary>
        /// Item helper used for material lookups in SetOA_ItemsID and for the unit conversion
        /// factors in SetOA_StockUnitsID, RecalculateMaterialQuantityForOneProduct and
        /// FillCostDrivertDt.
        /// </summary>
        private Item MyItem = new Item();

        //-------------------------------------------
        //Zmienne dla właściwoscei/atrybutów
        private ItemTypeENUM _ItemType;
        /// <summary>
        /// Zero while a record is new. It is passed by ref to the save and then re-read from the
        /// saved header row. ExecutionAlreadyDone also queries by this value, so it must be set
        /// before any setter runs.
        /// </summary>
        private int _ID;
        private int _OA_ItemsID;
        /// <summary>
        /// Product unit before the latest change; the Unit and OA_StockUnitsID setters store it so
        /// RecalculateMaterialQuantityForOneProduct can convert from the old unit to the new one.
        /// </summary>
        private int _PrevOA_StockUnitsID;
        private int _OA_StockUnitsID;
        private int _OA_CostCentreID;
        private int _OA_ManufacturingExecutionOrderID;
        private string _Unit;
        private string _Code;
        private string _Name;
        private string _CostCentreName;
        /// <summary>
        /// DateTime.MinValue when no execution order has been resolved.
        /// </summary>
        private DateTime _ExecutionOrderDate;
        private int _ExecutionOrderDocumentNumber;
        private int _WorkInProcessOA_AccountsID;        // ID rachunku księgowego zapasu będącego w toku produkcji	            
        private string _WorkInProcessAccount;           // Konto syntetyczne zapasu będącego w toku produkcji

        //Zmienne dla właściwoscei/atrybutów używanych wewnętrznie
        private double StockRegisterRate;
        private double PreviousStockRegisterRate;

        /// <summary>
        /// Filled by GetTransactionTypeForManufacturingExecution on every SetProperties call; a
        /// zero result stops SetProperties before it writes anything.
        /// </summary>
        public int OA_TransactionTypesID;               //Wykorzystywane przy liście do zestawiania
        /// <summary>
        /// Starts as the current time from ClearPublicVariables (server time when not on the
        /// compact edition), is replaced by the stored date on load when not null, and is written
        /// to TransactionDate.
        /// </summary>
        public DateTime Date;
        private double Quantity_;
        private string Comment_;
        private bool HasEntries_;

        //Zmienne dla właściwoscei/atrybutów używanych++
        public DataSet ListDataSet;
        /// <summary>
        /// List-mode read descriptors. Slot 0 is the main view; slot 1, present only with related
        /// data, is the material view.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private DataTable[] WorkingDataTableForList;
        /// <summary>
        /// Passed by ref to ReadDataFromDatabase, so each adapter persists between ListRefresh
        /// calls on the same instance.
        /// </summary>
        private SqlDataAdapter DBSqlDataAdapter;
        private SqlCeDataAdapter DBCeSqlCeDataAdapter;

        //Zmienne dla właściwoscei atrybutów w trybie update
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        private DataTable[] WorkingDataTable;
        /// <summary>
        /// Separate descriptor and result arrays for CreateTransaction and
        /// ClearExecutionOrderEntries, so cost runs do not disturb the arrays of a loaded record.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] ExecutData;
        private DataTable[] ExecutDataTable;

        /// <summary>
        /// Passed by ref to DB_BeginTransaction and then to the matching commit or rollback, so the
        /// same flag value travels through one save or delete.
        /// </summary>
        private bool IsExternalDBTransaction = false;
        /// <summary>
        /// Re-entrancy guard for OnColumnChanging. Each Set helper raises it before writing other
        /// columns of the same row, so those writes skip the handler; OnColumnChanging clears it
        /// again once the change it is handling ends.
        /// </summary>
        private bool SecondSetValue;

        /// <summary>
        /// Fields are initialised inline; ActiveDatabase stays null until an entry method assigns
        /// it.
        /// </summary>
        public ManufacturingExecution()
        {
        }

        //--------------------------------------------------
        //WŁAŚCIWOŚCI KLASY
        public int ID { get { return _ID; } }
        public string Code
        {
            get { return _Code; }
        }

        public string Name
        {
            get { return _Name; }
        }

        /// <summary>
        /// The setter clears product code, name and unit, then loads them for the new item. The
        /// RIGHT JOIN keeps an item that has no stock unit, with an empty Unit. If no item row
        /// comes back, every field stays cleared; for example, setting 15 with no item 15 leaves
        /// OA_ItemsID at 0. Unlike the unit setters, this one does not rescale the material
        /// quantities.
        /// </summary>
        public int OA_ItemsID
        {
            get { return _OA_ItemsID; }
            set
            {
                // ExecutionAlreadyDone logs its own error, so the assignment is silently dropped
                // here once entries exist.
                if (ExecutionAlreadyDone())
                    return;
                _OA_ItemsID = 0;
                _Code = "";
                _Name = "";
                _OA_StockUnitsID = 0;
                _Unit = "";

                DataTable ItemsDataTable = new DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase
                                        ("SELECT [OA_Items].[Code],[OA_Items].[Name],[OA_Items].[OA_StockUnitsID],[OA_StockUnits].[Unit] " +
                                                " FROM [OA_StockUnits] RIGHT JOIN [OA_Items] ON [OA_StockUnits].[OA_StockUnitsID]=[OA_Items].[OA_StockUnitsID]" +
                                                " WHERE [OA_ItemsID]=" + value.ToString()
                                        , ItemsDataTable
                                        , ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout
                                        , ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (ItemsDataTable.Rows.Count > 0)
                {
                    _OA_ItemsID = value;
                    _Code = ItemsDataTable.Rows[0]["Code"].ToString();
                    _Name = ItemsDataTable.Rows[0]["Name"].ToString();
                    _OA_StockUnitsID = MyDORVOTRO_Tools.GetIntValue(ItemsDataTable.Rows[0]["OA_StockUnitsID"].ToString());
                    _Unit = ItemsDataTable.Rows[0]["Unit"].ToString();
                }
            }
        }

        public int OA_StockUnitsID
        {
            get { return _OA_StockUnitsID; }
            set
            {
                if (ExecutionAlreadyDone())
                    return;
                // Saving the old unit before overwriting it is what lets the rescale below convert
                // from old to new.
                _PrevOA_StockUnitsID = _OA_StockUnitsID;
                _OA_StockUnitsID = value;
                _Unit = MyDORVOTRO_Tools.GetValue("Unit", "OA_StockUnits",
                    "[OA_StockUnitsID]=" + value.ToString()
                    , ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout
                    , ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

                // Each material row's "Quantity for one product" is multiplied by the factor
                // between the previous and the new product unit.
                RecalculateMaterialQuantityForOneProduct();
            }
        }

        public string Unit
        {
            get { return _Unit; }
            set
            {
                if (ExecutionAlreadyDone())
                    return;
                // The reverse path looks the unit up by its text. Quotes are doubled and the N
                // prefix makes the literal Unicode. Unknown text yields id 0 and clears Unit, yet
                // the rescale below still runs with the previous unit as its source.
                _PrevOA_StockUnitsID = _OA_StockUnitsID;
                _Unit = value;
                _OA_StockUnitsID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_StockUnitsID", "OA_StockUnits",
                                    "[Unit]=N'" + value.Replace("'", "''") + "'"
                                    , ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout
                                    , ActiveDatabase.oCeTrans, ActiveDatabase.oTrans)
                                    );
                if (_OA_StockUnitsID == 0)
                    _Unit = "";

                RecalculateMaterialQuantityForOneProduct();

            }
        }

        public int OA_CostCentreID
        {
            get { return _OA_CostCentreID; }
            set
            {
                if (ExecutionAlreadyDone())
                    return;
                // The id is stored as given without being checked; the name is whatever GetValue
                // returns for that id.
                _OA_CostCentreID = value;
                _CostCentreName = MyDORVOTRO_Tools.GetValue("Name", "OA_CostCentre",
                                    "[OA_CostCentreID]=" + value.ToString()
                                    , ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout
                                    , ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
        }
        public string CostCentreName
        {
            get { return _CostCentreName; }
            set
            {
                if (ExecutionAlreadyDone())
                    return;
                _CostCentreName = value;
                // Looks the id up by name. An unknown name clears both the id and the name, so the
                // pair never holds a name without an id.
                _OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_CostCentreID", "OA_CostCentre",
                                    "[Name]=N'" + value.Replace("'", "''") + "'"
                                    , ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout
                                    , ActiveDatabase.oCeTrans, ActiveDatabase.oTrans)
                                    );
                if (_OA_CostCentreID == 0)
                    _CostCentreName = "";
            }
        }

        public int OA_ManufacturingExecutionOrderID
        {
            get { return _OA_ManufacturingExecutionOrderID; }
            set
            {
                if (ExecutionAlreadyDone())
                    return;
                // The order fields are reset first so that an unknown order leaves all of them
                // empty rather than stale.
                _OA_ManufacturingExecutionOrderID = 0;
                _ExecutionOrderDate = DateTime.MinValue;
                _ExecutionOrderDocumentNumber = 0;
                _WorkInProcessOA_AccountsID = 0;
                _WorkInProcessAccount = "";

                DataTable OrderDataTable = new DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase
                                        ("SELECT [M].[Date],[M].[NumericDocumentNumber],[M].[OA_AccountsID],[A].[Account] " +
                                        " FROM [OA_Accounts] AS [A] RIGHT JOIN [OA_ManufacturingExecutionOrder] AS [M] ON [A].[OA_AccountsID]=[M].[OA_AccountsID]" +
                                        " WHERE [M].[OA_ManufacturingExecutionOrderID]=" + value.ToString()
                                        , OrderDataTable
                                        , ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout
                                        , ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (OrderDataTable.Rows.Count > 0)
                {
                    _OA_ManufacturingExecutionOrderID = value;
                    _WorkInProcessOA_AccountsID = MyDORVOTRO_Tools.GetIntValue(OrderDataTable.Rows[0]["OA_AccountsID"].ToString());
                    _WorkInProcessAccount = MyDORVOTRO_Tools.GetStringValue(OrderDataTable.Rows[0]["Account"].ToString());
                    _ExecutionOrderDate = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)OrderDataTable.Rows[0]["Date"], true);
                    _ExecutionOrderDocumentNumber = MyDORVOTRO_Tools.GetIntValue(OrderDataTable.Rows[0]["NumericDocumentNumber"].ToString());
                }
            }
        }

        public DateTime ExecutionOrderDate
        {
            get { return _ExecutionOrderDate; }
        }

        public int ExecutionOrderDocumentNumber
        {
            get { return _ExecutionOrderDocumentNumber; }
        }

        /// <summary>
        /// A negative value logs an error and keeps the old quantity. An accepted value rescales
        /// every material row's "Used quantity" through the column handlers.
        /// </summary>
        public double ProducedQuantity
        {
            get { return Quantity_; }
            set
            {
                if (ExecutionAlreadyDone())
                    return;
                if (value < 0)
                {
                    ActiveDatabase.ErrorAdd(51185, "", ComposeError(_ID)
                        , "", ErrorTypeENUM.ErrorType_Error
                        , Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                        this.GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                    return;
                }
                Quantity_=value;

                // With "Quantity for one product" 0.5 and a new quantity of 10, each row's "Used
                // quantity" becomes 5.
                RecalculateMaterialUsedQuantity();
            }
        }

        public string Comment
        {
            get { return Comment_; }
            set
            {
                if (ExecutionAlreadyDone())
                    return;
                Comment_ = value;

            }
        }

        /// <summary>
        /// Read from the record view on load and false for a new record; no setter exists because
        /// posting sets it elsewhere.
        /// </summary>
        public bool HasEntries
        {
            get { return HasEntries_; }
        }

        public int WorkInProcessOA_AccountsID
        {
            get { return _WorkInProcessOA_AccountsID; }
        }

        public string WorkInProcess_Account
        {
            get { return _WorkInProcessAccount; }
        }

        //--------------------------------------------------
        //METODY KLASY - wspólne

        public DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0
            , string Filter_String = "", string SORT_String = "")
        {
            DataTable ListDataTable = new DataTable();
            ListFillData(pActiveDataBase, ref ListDataTable, SELECT_TOP_RecordsCount
                 , Filter_String, SORT_String);
            return ListDataTable;
        }
       
        /// <summary>
        /// Sets ActiveDatabase and sizes the list arrays, with two slots when related material rows
        /// are wanted and one otherwise, then delegates the query to ListRefresh. Later ListRefresh
        /// calls reuse these arrays, so this must run first.
        /// </summary>
        public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable
            , int SELECT_TOP_RecordsCount = 0
            , string Filter_String = "", string SORT_String = ""
            , bool GetRelatedTableInfo = false)
        {
            ActiveDatabase = pActiveDataBase;
            if (GetRelatedTableInfo)
            {
                MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[2];
                WorkingDataTableForList = new DataTable[2];
            }
            else
            {
                MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
                WorkingDataTableForList = new DataTable[1];
            }

            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

            if (GetRelatedTableInfo)
            {
                MySaveDataToDatabaseForList[1].TableName = "ViewOA_ManufacturingExecutionBOM";
                MySaveDataToDatabaseForList[1].ID_FieldName = "OA_ManagerialEntriesID";
                // Marked not for update, so the list read treats material rows as display data
                // only.
                MySaveDataToDatabaseForList[1].TableIsNotForUpdate = true;
            }
            return ListRefresh(ref ListDataTable, Filter_String, SORT_String, GetRelatedTableInfo);
        }

        /// <summary>
        /// Can be called again to re-query with a new filter or sort order. An unreadable table
        /// gets the filter 1=2, which returns the column layout with no rows; otherwise the view
        /// permission is merged into Filter_String.
        /// </summary>
        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String, bool GetRelatedTableInfo = false)
        {
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }
            else
            {
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String, -1);
            }
            if (GetRelatedTableInfo)
            {
                // On the compact edition the view is not queried by name; its stored declaration
                // from OA_Views is inlined as a derived table under the view's name.
                if (ActiveDatabase.isDBCompactEdition)
                {
                    string ViewDeclaration = MyDORVOTRO_Tools.GetValue("[ViewDeclaration]", "[OA_Views]", " [ViewName] =N'" + ViewName + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
                    // Material rows are limited to header IDs that pass the same WHERE as the main
                    // list, so both tables describe the same set of executions.
                    MySaveDataToDatabaseForList[1].WHERE_String = "WHERE " + IDFieldName
                                                                    + " IN (SELECT " + IDFieldName + " FROM (" + ViewDeclaration + ") AS "
                                                                    + ViewName + " " + MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String) + ")";
                }
                else
                {
                    MySaveDataToDatabaseForList[1].WHERE_String = "WHERE " + IDFieldName
                                                                    + " IN (SELECT " + IDFieldName + " FROM " + ViewName + " "
                                                                    + MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String) + ")";
                }

                MySaveDataToDatabaseForList[1].ORDERBY_String = MyDORVOTRO_Tools.GlueORDERBY(IDFieldName);
            }

            // Reads with mode -1 and keeps the adapters by ref.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList
                                                       , ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter
                                                       , ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter
                                                       , ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand
                    , ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                    this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting");

                // After logging the failure it re-reads with 1=2 so the caller still gets a table
                // with columns. Any exception while handing the table back is swallowed, and false
                // is returned either way.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList
                                                       , ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter
                                                       , ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter
                                                       , ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                try
                {
                    ListDataTable = WorkingDataTableForList[0];
                }
                catch
                {
                }
                return false;
            }

            ListDataTable = WorkingDataTableForList[0];

            if (GetRelatedTableInfo)
            {
                // Only when related data was requested; ListDataTable and
                // WorkingDataTableForList[0] are the same object at this point, so the rename
                // inside also renames the caller's table.
                FillAdditionalFields(ref ListDataTable);
            }

            return true;
        }

        private void FillAdditionalFields(ref DataTable ListDataTable)
        {
            // Copy gives the DataSet its own tables, so later list reads do not change what
            // ListDataSet holds.
            ListDataSet = new DataSet();
            WorkingDataTableForList[0].TableName = "ManufacturingExecution";
            WorkingDataTableForList[1].TableName = "ManufacturingExecutionBOM";
            ListDataSet.Tables.Add(WorkingDataTableForList[0].Copy());
            ListDataSet.Tables.Add(WorkingDataTableForList[1].Copy());
        }

        /// <summary>
        /// Uses the DataBase passed in, which shadows the field, so it can refresh one list row by
        /// id without loading a record first.
        /// </summary>
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values
                , ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans
                ,ActiveDatabase.oTrans , ActiveDatabase.CommandTimeout);
        }

        //--------------------------------------------------
        //METODY KLASY - indywidualne 

        public bool AddNew(DataBase pActiveDataBase, int OA_ManufacturingExecutionOrderID
                            , int pOA_CostCentreID = 0, int OA_ManufacturingDesignID = 0)
        {
            ActiveDatabase = pActiveDataBase;
            _ID = 0;
            _OA_ManufacturingExecutionOrderID = OA_ManufacturingExecutionOrderID;
            if (pOA_CostCentreID != 0)
            {
                OA_CostCentreID = pOA_CostCentreID;
            }
            return GetProperties(ActionTypeENUM.ActionType_Addnew, OA_ManufacturingDesignID);
        }

        /// <summary>
        /// Same as the id overload but resolves the cost centre by name; an empty string leaves the
        /// cost centre as it is, and if it is still zero the default from the parameters row is
        /// used.
        /// </summary>
        public bool AddNew(DataBase pActiveDataBase, int OA_ManufacturingExecutionOrderID
                            , string pCostCentre, int OA_ManufacturingDesignID=0)
        {
            ActiveDatabase = pActiveDataBase;
            _ID = 0;
            _OA_ManufacturingExecutionOrderID = OA_ManufacturingExecutionOrderID;
            if (pCostCentre != "")
            {
                CostCentreName = pCostCentre;
            }
            return GetProperties(ActionTypeENUM.ActionType_Addnew, OA_ManufacturingDesignID);
        }

        /// <summary>
        /// Loads an existing record for editing; false when the table is unreadable, the read
        /// fails, or no header row exists for a nonzero ID.
        /// </summary>
        public bool Get(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update);
        }

        /// <summary>
        /// Same sequence as Get.
        /// </summary>
        public bool GetByID(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update);
        
        }

        /// <summary>
        /// Central loader for new, update and delete modes. It resets the fields, sizes the
        /// descriptor arrays (seven slots when a design is imported, five otherwise) and reads
        /// every slot in one call. It then maps the results into the public tables, attaches the
        /// material-row handlers and copies the record or order values into the fields.
        /// </summary>
        private bool GetProperties(ActionTypeENUM pUpdateAction, int OA_ManufacturingDesignID = 0
                            ,string WorkInProcessAccount="")
        {
            UpdateAction = pUpdateAction;

            // Needs ActiveDatabase for the date. It resets item and quantity fields but not the
            // order, account or cost-centre fields, which AddNew may already have set.
            ClearPublicVariables();

            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                return false;
            }

            if (pUpdateAction == ActionTypeENUM.ActionType_Addnew)
            {
                if (OA_ManufacturingDesignID != 0)
                {
                    MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[0 + 7];
                    WorkingDataTable = new DataTable[0 + 7];
                }
                else
                {
                    MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[0 + 5];
                    WorkingDataTable = new DataTable[0 + 5];
                }
            }
            else
            {
                MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[0 + 5];
                WorkingDataTable = new DataTable[0 + 5];
            }

            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[0].SQL_SELECT_String = SQLSelectForUpdate;
            // For a new record _ID is 0, so the header, material and view slots all select by 0.
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            MySaveDataToDatabase[1].TableName = "OA_ManagerialEntries";
            MySaveDataToDatabase[1].ID_FieldName = "OA_ManagerialEntriesID";
            MySaveDataToDatabase[1].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            MySaveDataToDatabase[1].ViewForPermission = "ViewOA_ManagerialEntries";

            MySaveDataToDatabase[2].TableName = "ViewOA_ManufacturingExecutionBOM";
            MySaveDataToDatabase[2].ID_FieldName = "OA_ManagerialEntriesID";
            MySaveDataToDatabase[2].ORDERBY_String = "OA_ManagerialEntriesID";
            MySaveDataToDatabase[2].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            // Read-only slots are flagged so the later save leaves them alone.
            MySaveDataToDatabase[2].TableIsNotForUpdate = true;

            MySaveDataToDatabase[3].TableName = "ViewOA_ParametersBrief";
            MySaveDataToDatabase[3].ID_FieldName = "OA_ParametersID";           
            MySaveDataToDatabase[3].TableIsNotForUpdate = true;

            if (pUpdateAction == ActionTypeENUM.ActionType_Addnew)
            {
                // With order 0 the new execution reuses the order of the user's most recent
                // transaction that has one, found by the highest transaction id.
                if (_OA_ManufacturingExecutionOrderID == 0)
                {
                    MySaveDataToDatabase[4].SQL_SELECT_String =
                        "SELECT TOP (1) [T].[OA_ManufacturingExecutionOrderID],[M].[Date],[M].[NumericDocumentNumber],[M].[OA_AccountsID],[A].[Account] " +
                        " FROM [OA_Accounts] AS [A] " +
                        " RIGHT JOIN ([OA_ManufacturingExecutionOrder] AS [M] RIGHT JOIN [OA_Transactions] AS [T] " +
                        " ON [M].[OA_ManufacturingExecutionOrderID]=[T].[OA_ManufacturingExecutionOrderID])" +
                        " ON  [A].[OA_AccountsID]=[M].[OA_AccountsID] " +
                        " WHERE [T].[OA_ManufacturingExecutionOrderID] IS NOT NULL AND [T].[OA_ManufacturingExecutionOrderID]>0 " +
                        " AND [T].[OA_UsersID]=" + ActiveDatabase.OA_UsersID
                        + " ORDER BY [T].[OA_TransactionsID] DESC";
                }
                else
                {
                    // The order is created and saved through its own Update(false) before this
                    // record's data is read, so its new ID can go into the SELECT just below.
                    if (_OA_ManufacturingExecutionOrderID == -1)
                    {
                        //Trzeba zdążyć przed transakcją!
                        if (!myManufacturingExecutionOrder.AddNew(ActiveDatabase))
                            return false;
                        if (!myManufacturingExecutionOrder.Update(false))
                            return false;
                        _OA_ManufacturingExecutionOrderID = myManufacturingExecutionOrder.ID;
                    }
                    // For a given or freshly created order, reads its date, document number and
                    // work-in-process account.
                    MySaveDataToDatabase[4].SQL_SELECT_String =
                        "SELECT [M].[OA_ManufacturingExecutionOrderID],[M].[Date],[M].[NumericDocumentNumber],[M].[OA_AccountsID],[A].[Account] " +
                        " FROM [OA_Accounts] AS [A] " +
                        " RIGHT JOIN [OA_ManufacturingExecutionOrder] AS [M]" +
                        " ON  [A].[OA_AccountsID]=[M].[OA_AccountsID] " +
                        " WHERE [M].[OA_ManufacturingExecutionOrderID] = " + _OA_ManufacturingExecutionOrderID;

                }
                MySaveDataToDatabase[4].TableIsNotForUpdate = true;

                // The design header and design material list are read by the design id;
                // ImportResourcesFromDesign later copies them in.
                if (OA_ManufacturingDesignID != 0)
                {
                    MySaveDataToDatabase[5].TableName = "ViewOA_ManufacturingDesign";
                    MySaveDataToDatabase[5].WHERE_String = "WHERE [OA_ManufacturingDesignID] = " + OA_ManufacturingDesignID;
                    MySaveDataToDatabase[5].TableIsNotForUpdate = true;

                    MySaveDataToDatabase[6].TableName = "ViewOA_ManufacturingDesignBOM";
                    MySaveDataToDatabase[6].WHERE_String = "WHERE [OA_ManufacturingDesignID] = " + OA_ManufacturingDesignID;
                    MySaveDataToDatabase[6].TableIsNotForUpdate = true;
                }
            }
            else
            {
                // In update and delete modes slot 4 holds the record's display row, which supplies
                // names, dates and the HasEntries flag.
                MySaveDataToDatabase[4].TableName = "ViewOA_ManufacturingExecution";
                MySaveDataToDatabase[4].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
                MySaveDataToDatabase[4].TableIsNotForUpdate = true;
            }

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase((int)UpdateAction, MySaveDataToDatabase, WorkingDataTable
                                                    , ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans
                                                    , ActiveDatabase.DBConnection, ActiveDatabase.oTrans
                                                    , ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand
                    , ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                    this.GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                return false;
            }
            DataTable_ = WorkingDataTable[0];
            ManufacturingExecutionBOMDataTable = WorkingDataTable[1];
            ManufacturingExecutionBOMView = WorkingDataTable[2];
            ParametersView = WorkingDataTable[3];
            // Only update mode keeps the display row, and the field copy below also checks for
            // update mode, so a delete load leaves the fields as ClearPublicVariables set them.
            if (pUpdateAction == ActionTypeENUM.ActionType_Update)
            {
                ManufacturingExecutionView = WorkingDataTable[4];
            }

            // The handlers are attached after the material rows are read, so loading does not
            // trigger them; rows added later, including the design import, do go through them.
            ManufacturingExecutionBOMView.ColumnChanging += new DataColumnChangeEventHandler(OnColumnChanging);
            ManufacturingExecutionBOMView.TableNewRow += new DataTableNewRowEventHandler(OnTableNewRow);
            ManufacturingExecutionBOMView.RowDeleted += new DataRowChangeEventHandler(OnRowDeleting);

            // A nonzero ID whose header row is missing means the record does not exist; false is
            // returned without logging an error here.
            if (UpdateAction != ActionTypeENUM.ActionType_Addnew && DataTable_.Rows.Count == 0 && _ID!=0)
            {
                return false;
            }

            if (UpdateAction == ActionTypeENUM.ActionType_Update && ManufacturingExecutionView.Rows.Count != 0)
            {
                // Values go into the backing fields directly, bypassing the setters, so loading
                // runs no lookups, no HasEntries checks and no material rescaling. A null date
                // keeps the current time, and a null order date keeps MinValue.
                _ID = MyDORVOTRO_Tools.GetIntValue(ManufacturingExecutionView.Rows[0][IDFieldName].ToString());
                _OA_ItemsID = MyDORVOTRO_Tools.GetIntValue(ManufacturingExecutionView.Rows[0]["OA_ItemsID"].ToString().Trim());
                _Code = MyDORVOTRO_Tools.GetStringValue(ManufacturingExecutionView.Rows[0]["Code"].ToString());
                _Name = MyDORVOTRO_Tools.GetStringValue(ManufacturingExecutionView.Rows[0]["Product name"].ToString());
                _OA_StockUnitsID = MyDORVOTRO_Tools.GetIntValue(ManufacturingExecutionView.Rows[0]["OA_StockUnitsID"].ToString());
                _Unit = MyDORVOTRO_Tools.GetStringValue(ManufacturingExecutionView.Rows[0]["Unit"].ToString());
                _OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(ManufacturingExecutionView.Rows[0]["OA_CostCentreID"].ToString().Trim());
                _CostCentreName = MyDORVOTRO_Tools.GetStringValue(ManufacturingExecutionView.Rows[0]["Cost centre name"].ToString().Trim());
                if (!System.DBNull.Value.Equals(ManufacturingExecutionView.Rows[0]["Date"]))
                    Date = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)ManufacturingExecutionView.Rows[0]["Date"], true);
                Quantity_ = MyDORVOTRO_Tools.GetDoubleValue(ManufacturingExecutionView.Rows[0]["Produced quantity"].ToString().Trim(), 8);
                Comment_ = MyDORVOTRO_Tools.GetStringValue(ManufacturingExecutionView.Rows[0]["Comment"].ToString());
                _OA_ManufacturingExecutionOrderID = MyDORVOTRO_Tools.GetIntValue(ManufacturingExecutionView.Rows[0]["OA_ManufacturingExecutionOrderID"].ToString().Trim());
                if (!System.DBNull.Value.Equals(ManufacturingExecutionView.Rows[0]["Execution order date"]))
                    _ExecutionOrderDate = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)ManufacturingExecutionView.Rows[0]["Execution order date"], true);
                _ExecutionOrderDocumentNumber = MyDORVOTRO_Tools.GetIntValue(ManufacturingExecutionView.Rows[0]["Execution order document number"].ToString());
                _WorkInProcessOA_AccountsID=MyDORVOTRO_Tools.GetIntValue(ManufacturingExecutionView.Rows[0]["WorkInProcessOA_AccountsID"].ToString());
                _WorkInProcessAccount=MyDORVOTRO_Tools.GetStringValue(ManufacturingExecutionView.Rows[0]["Work in process account"].ToString());
                HasEntries_=MyDORVOTRO_Tools.GetBooleanValue(ManufacturingExecutionView.Rows[0]["Has entries"].ToString());

            }

            //Jeżeli nowe
            if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
            {
                // A new record without a cost centre takes the default from the first parameters
                // row, which is expected to exist.
                if (_OA_CostCentreID == 0)
                {
                    _OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(ParametersView.Rows[0]["OA_CostCentreID"].ToString());
                    _CostCentreName = MyDORVOTRO_Tools.GetStringValue(ParametersView.Rows[0]["Cost centre name"].ToString().Trim());
                }
                // An order row was found, either the user's last order or the one requested, so
                // its date, number and account are taken.
                if (WorkingDataTable[4].Rows.Count > 0)
                {
                    //Ustalamy z bieżącego zapisu
                    _OA_ManufacturingExecutionOrderID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[4].Rows[0]["OA_ManufacturingExecutionOrderID"].ToString());
                    _WorkInProcessOA_AccountsID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[4].Rows[0]["OA_AccountsID"].ToString());
                    _WorkInProcessAccount = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[4].Rows[0]["Account"].ToString());
                    _ExecutionOrderDate = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)WorkingDataTable[4].Rows[0]["Date"], true);
                    _ExecutionOrderDocumentNumber = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[4].Rows[0]["NumericDocumentNumber"].ToString());
                }
                else if (_OA_ManufacturingExecutionOrderID == 0)
                {
                    //Nie istnieje żadny odpis, utorzyć nowy
                    if (!myManufacturingExecutionOrder.AddNew(ActiveDatabase))
                        return false;
                    if (!myManufacturingExecutionOrder.Update(false))
                        return false;
                    _OA_ManufacturingExecutionOrderID = myManufacturingExecutionOrder.ID;
                    _WorkInProcessOA_AccountsID = myManufacturingExecutionOrder.WorkInProcessOA_AccountsID;
                    _WorkInProcessAccount = myManufacturingExecutionOrder.WorkInProcess_Account;
                    _ExecutionOrderDate = myManufacturingExecutionOrder.Date;
                    _ExecutionOrderDocumentNumber = myManufacturingExecutionOrder.DocumentNumber;
                }
                else
                {
                    // Reached when a specific order id was given but no row came back; an error is
                    // logged and loading fails.
                    if (_OA_ManufacturingExecutionOrderID == 0)
                    {
                        ActiveDatabase.ErrorAdd(51180, "", ""
                        , "", ErrorTypeENUM.ErrorType_Error
                        , Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                        this.GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                    }
                    else
                    {
                        ActiveDatabase.ErrorAdd(51181, "", ""
                        , "", ErrorTypeENUM.ErrorType_Error
                        , Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                        this.GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                    }
                    return false;
                }

                // The import runs after the order is resolved, so imported rows already see the
                // final header values through OnTableNewRow.
                if (OA_ManufacturingDesignID != 0)
                {
                    ImportResourcesFromDesign(WorkingDataTable[5], WorkingDataTable[6]);
                }

            }

            return true;
        }

        /// <summary>
        /// Overwrites product, unit and produced quantity from the first design row through the
        /// backing fields, so no setter checks run. It then appends one material-view row per
        /// design material, with the design Quantity landing in "Used quantity". NewRow fires
        /// OnTableNewRow for sequence number and cost centre, and each column assignment passes
        /// through OnColumnChanging. Because the produced quantity is set before the loop, "Used
        /// quantity" is divided by the design's product quantity to give "Quantity for one
        /// product".
        /// </summary>
        public void ImportResourcesFromDesign(DataTable ProductFromDesign,DataTable BOMFromDesign)
        {
            if (ProductFromDesign.Rows.Count > 0)
            {
                _OA_ItemsID = MyDORVOTRO_Tools.GetIntValue(ProductFromDesign.Rows[0]["OA_ItemsID"].ToString().Trim());
                _Code = MyDORVOTRO_Tools.GetStringValue(ProductFromDesign.Rows[0]["Code"].ToString());
                _Name = MyDORVOTRO_Tools.GetStringValue(ProductFromDesign.Rows[0]["Product name"].ToString());
                _OA_StockUnitsID = MyDORVOTRO_Tools.GetIntValue(ProductFromDesign.Rows[0]["OA_StockUnitsID"].ToString());
                _Unit = MyDORVOTRO_Tools.GetStringValue(ProductFromDesign.Rows[0]["Unit"].ToString());
                Quantity_ = MyDORVOTRO_Tools.GetDoubleValue(ProductFromDesign.Rows[0]["Quantity"].ToString().Trim(),8);
            }

            for (int i = 0; i < BOMFromDesign.Rows.Count; i++)
            {
                DataRow NewRow = ManufacturingExecutionBOMView.NewRow();
                NewRow["OA_ItemsID"] = BOMFromDesign.Rows[i]["OA_ItemsID"];
                NewRow["Code"] = BOMFromDesign.Rows[i]["Code"];
                NewRow["Material name"] = BOMFromDesign.Rows[i]["Material name"];
                NewRow["OA_StockUnitsID"] = BOMFromDesign.Rows[i]["OA_StockUnitsID"];
                NewRow["Unit"] = BOMFromDesign.Rows[i]["Unit"];
                NewRow["Used quantity"] = BOMFromDesign.Rows[i]["Quantity"];
                NewRow["OA_CostDriverID"] = BOMFromDesign.Rows[i]["OA_CostDriverID"];
                ManufacturingExecutionBOMView.Rows.Add(NewRow);
            }

        }
        /// <summary>
        /// The server date is fetched as text with SELECT GETDATE() and parsed back, so Date
        /// follows the server clock rather than the client's; on the compact edition the local
        /// clock is used.
        /// </summary>
        private void ClearPublicVariables()
        {

            if (ActiveDatabase.isDBCompactEdition)
            {
                Date = DateTime.Now;
            }
            else
            {
                Date = MyDORVOTRO_Tools.GetDateTimeValue(DateTime.Parse(MyDORVOTRO_Tools.GetValue("SELECT GETDATE() AS DateTime ", ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans)), true);
            }


            _OA_ItemsID = 0;
            _OA_StockUnitsID = 0;
            _Unit = "";
            _Code = "";
            _Name = "";
            Quantity_ = 0;
            Comment_ = "";
            _ExecutionOrderDate = DateTime.MinValue;
            _ExecutionOrderDocumentNumber = 0;
            HasEntries_ = false;
        }

        /// <summary>
        /// Copies the fields into the header row. Zero ids become DBNull so those columns hold NULL
        /// rather than 0. DocumentalConfirm, Delay and IsStartBalance are always 0. User,
        /// department and CreateDate are written only for a new record, and LastUpdateDate on every
        /// save. If the transaction type cannot be resolved, the row is left untouched.
        /// </summary>
        private void SetProperties()
        {
            if (!GetTransactionTypeForManufacturingExecution())
                return;

            if (_OA_ItemsID == 0)
            {
                DataTable_.Rows[0]["OA_ItemsID"] = System.DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["OA_ItemsID"] = _OA_ItemsID;
            }
            if (_OA_StockUnitsID == 0)
            {
                DataTable_.Rows[0]["OA_StockUnitsID"] = System.DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["OA_StockUnitsID"] = _OA_StockUnitsID;
            }
            if (_OA_CostCentreID == 0)
            {
                DataTable_.Rows[0]["OA_CostCentreID"] = System.DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["OA_CostCentreID"] = _OA_CostCentreID;
            }
            if (_OA_ManufacturingExecutionOrderID == 0)
            {
                DataTable_.Rows[0]["OA_ManufacturingExecutionOrderID"] = System.DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["OA_ManufacturingExecutionOrderID"] = _OA_ManufacturingExecutionOrderID;
            }
            DataTable_.Rows[0]["TransactionDate"] = Date;
            DataTable_.Rows[0]["Quantity"] = Quantity_;
            DataTable_.Rows[0]["Comment"] = Comment;
            DataTable_.Rows[0]["HasEntries"] = HasEntries;
            DataTable_.Rows[0]["OA_TransactionTypesID"] = OA_TransactionTypesID;
            DataTable_.Rows[0]["DocumentalConfirm"] = 0;
            DataTable_.Rows[0]["Delay"] = 0;
            DataTable_.Rows[0]["IsStartBalance"] = 0;

            // Creator, department and creation time are stamped only once, when the record is
            // inserted.
            if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
            {
                DataTable_.Rows[0]["OA_UsersID"] = ActiveDatabase.OA_UsersID;
                DataTable_.Rows[0]["OA_DepartmentsID"] = ActiveDatabase.OA_DepartmentsID;

                if (ActiveDatabase.isDBCompactEdition)
                {
                    DataTable_.Rows[0]["CreateDate"] = DateTime.Now;
                }
                else
                {
                    DataTable_.Rows[0]["CreateDate"] = MyDORVOTRO_Tools.GetDateTimeValue(DateTime.Parse(MyDORVOTRO_Tools.GetValue("SELECT GETDATE() AS DateTime ", ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans)),true);
                }
            }
            if (ActiveDatabase.isDBCompactEdition)
            {
                DataTable_.Rows[0]["LastUpdateDate"] = DateTime.Now;
            }
            else
            {
                DataTable_.Rows[0]["LastUpdateDate"] = MyDORVOTRO_Tools.GetDateTimeValue(DateTime.Parse(MyDORVOTRO_Tools.GetValue("SELECT GETDATE() AS DateTime ", ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans)),true);
            }
        }

        /// <summary>
        /// Order of steps: the fields are written to the row first, because IsActionEnable receives
        /// that row. Permission and licence checks follow, then the material rows are mapped. Only
        /// then does a transaction begin for the save, which is rolled back on failure and
        /// committed on success. With FillIDsInManufacturingExecutionBOM the material view is
        /// refreshed from the database afterwards.
        /// </summary>
        public bool Update(bool FillIDsInManufacturingExecutionBOM=false)
        {
            SetProperties();

            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
                return false;

            if (!CheckProperties(UpdateAction))
                return false;

            Fill_ManufacturingExecutionBOMDataTable();

            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition
                                        , ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection
                                        , ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans
                                        , ActiveDatabase.CommandTimeout);

            ActiveDatabase.SetViewPermissionForStruct((int)UpdateAction, MySaveDataToDatabase);
            // Saves all descriptor slots in one call within the open transaction; _ID travels by
            // ref.
            bool IsSaveOK = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase((int)UpdateAction, ref _ID, -1, "TransactionDate"
                                    , MySaveDataToDatabase, WorkingDataTable
                                    , ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans,
                                    ActiveDatabase.DBConnection, ActiveDatabase.oTrans,
                                    ActiveDatabase.CommandTimeout,
                                    ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);

            if (!IsSaveOK)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition
                                                    , ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand
                        , ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                        this.GetType().Name, "Update", "DORVOTRO_Administrate");
                return false;
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition
                                            , ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            // After commit, _ID is taken from the header row, which is the value later
            // material-row mapping and HasEntries checks rely on.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());

            // Re-reads the material view, inlining the stored view declaration on the compact
            // edition, and merges it into the existing view by OA_ManagerialEntriesID.
            // AcceptChanges then clears the pending state. New view rows thereby gain their
            // database ids, so the next Fill_ManufacturingExecutionBOMDataTable matches them
            // instead of adding them again.
            if(FillIDsInManufacturingExecutionBOM)
            {
                DataTable ReadedOA_ManufacturingExecutionBOMDataTable = new DataTable();
                if (ActiveDatabase.isDBCompactEdition)
                {
                    string ViewDeclaration = MyDORVOTRO_Tools.GetValue("[ViewDeclaration]", "[OA_Views]", " [ViewName] =N'ViewOA_ManufacturingExecutionBOM'", ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
                    MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT * FROM (" + ViewDeclaration + ") AS [" + ViewName + "] WHERE [" + IDFieldName + "]=" + _ID.ToString()
                        , ReadedOA_ManufacturingExecutionBOMDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                }
                else
                {
                    MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT  * FROM ViewOA_ManufacturingExecutionBOM  WHERE [" + IDFieldName + "]=" + _ID.ToString()
                            , ReadedOA_ManufacturingExecutionBOMDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                }
                MyDORVOTRO_Tools.SynchronizeTwoDataTable(1,
                                ReadedOA_ManufacturingExecutionBOMDataTable, ManufacturingExecutionBOMView, "OA_ManagerialEntriesID");
                ManufacturingExecutionBOMView.AcceptChanges();
            }
            return true;
        }

        /// <summary>
        /// A zero manufacturing licence blocks every action. For an evaluation copy the count of
        /// non-opening-balance transactions limits writes. With 200 rows a new record is refused
        /// but an edit is allowed; with 201 rows edits are refused too. Deletes are never counted.
        /// </summary>
        private bool CheckProperties(ActionTypeENUM UpdateAction)
        {
            if (ActiveDatabase.LicenseManufacturing == 0)
            {
                ActiveDatabase.ErrorAdd(51228, "", "You can not use this object."
                    , "", ErrorTypeENUM.ErrorType_Error
                    , Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                    this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting");
                return false;
            }

                // Limitacja do 200 zapisów - wersja nielicencjonowana
                if (ActiveDatabase.EvaluationCopy
                    && UpdateAction != ActionTypeENUM.ActionType_Delete)
                {
                    int TransactionCount = MyDORVOTRO_Tools.GetIntValue(
                        MyDORVOTRO_Tools.GetValue("SELECT COUNT(*) FROM OA_Transactions WHERE IsStartBalance=0"
                                                                        , ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));

                    if (((UpdateAction == ActionTypeENUM.ActionType_Addnew)
                        && (TransactionCount >= 200))
                        || ((UpdateAction == ActionTypeENUM.ActionType_Update
                        && TransactionCount > 200)))
                    {
                        ActiveDatabase.ErrorAdd(51205, "", "<T>You have reached the maximum number of transactions allowed.</T> (200)"
                    , "", ErrorTypeENUM.ErrorType_Permission
                    , Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                    this.GetType().Name, "CheckProperties", "DORVOTRO_Accounting");
                        return false;
                    }
                }
            return true;
        }

        /// <summary>
        /// Prefix for save error texts, for example "OA_TransactionsID=12" followed by a newline.
        /// </summary>
        private string RecordVisualizer()
        {
            return IDFieldName + "=" + _ID.ToString() + "\n";
        }

        /// <summary>
        /// Returns the live view, so caller edits still pass through the attached handlers.
        /// </summary>
        public DataTable GetDataTableManufacturingExecutionBOM()
        {
            return ManufacturingExecutionBOMView;
        }

        /// <summary>
        /// A record whose entries already exist is refused before loading, with the error logged by
        /// ExecutionAlreadyDone. Otherwise it is loaded in delete mode so the descriptor arrays
        /// describe it, and then removed by RealDelete.
        /// </summary>
        public bool Delete(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;

            if (ExecutionAlreadyDone())
                return false;

            if (!GetProperties(ActionTypeENUM.ActionType_Delete))
                return false;

            return RealDelete();
        }

        /// <summary>
        /// Checks permission and licence, but not the evaluation count. It then opens a
        /// transaction, deletes the record's rows and calls BOTransaction.Delete for the same ID. A
        /// failure in either step rolls back both; otherwise the whole delete is committed.
        /// </summary>
        private bool RealDelete()
        {
            UpdateAction = ActionTypeENUM.ActionType_Delete;
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
                return false;

            if (ActiveDatabase.LicenseManufacturing == 0)
            {
                ActiveDatabase.ErrorAdd(51228, "", "You can not use this object."
                    , "", ErrorTypeENUM.ErrorType_Error
                    , Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                    this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting");
                return false;
            }

            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition
                                        , ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection
                                        , ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            // The header slot is flagged not-for-update and record-logged before the save; the
            // other slots keep their flags from GetProperties.
            MySaveDataToDatabase[0].TableIsNotForUpdate = true;
            MySaveDataToDatabase[0].SaveRecordLog = true;
            ActiveDatabase.SetViewPermissionForStruct((int)UpdateAction, MySaveDataToDatabase);

            bool IsSaveOK = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase((int)UpdateAction, ref _ID, -1, "Name"
                                    , MySaveDataToDatabase, WorkingDataTable
                                    , ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans,
                                    ActiveDatabase.DBConnection, ActiveDatabase.oTrans,
                                    ActiveDatabase.CommandTimeout,
                                    ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);

            if (!IsSaveOK)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition
                                                    , ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand
                        , ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                        this.GetType().Name, "RealDelete", "DORVOTRO_Administrate");
                return false;
            }

            // Runs with the same ActiveDatabase, whose oTrans and oCeTrans now hold the
            // transaction opened above, so its work commits or rolls back together with this
            // delete.
            if (!BOTransaction.Delete(_ID, ActiveDatabase))
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition
                                                    , ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

                return false;
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition
                                            , ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            return true;
        }

        //Przeliczenie ilości materiałów do wykonania jednej sztuki
        private void RecalculateMaterialUsedQuantity()
        {
            for (int i = 0; i < ManufacturingExecutionBOMView.Rows.Count; i++)
            {
                ManufacturingExecutionBOMView.Rows[i]["Quantity for one product"] = ManufacturingExecutionBOMView.Rows[i]["Quantity for one product"];
            }
        }

        /// <summary>
        /// Mirrors the material view into the updatable entries table in two passes. The first pass
        /// deletes table rows whose id is 0 or absent from the view. The second updates the
        /// matching row for every view row with a positive id, or appends a new row linked to the
        /// current ID. Zero ids become DBNull, and the view's display column names map to the
        /// table's stored names.
        /// </summary>
        public void Fill_ManufacturingExecutionBOMDataTable()
        {
            DataRow SourceRow;
            int Row;
            //Problem przy dodawaniu mogą być wymagane tylko UPDATE, bo tabela ma
            //ID_FieldName ustawione na  "OA_ManagerialEntriesID";
            //że wszystkie wpisy z datatable1 nie znajdują się w datatable2
            //wtedy należy je z datatable1 usunąć
            for (Row = 0; Row < ManufacturingExecutionBOMDataTable.Rows.Count; Row++)
            {
                if (MyDORVOTRO_Tools.GetIntValue(ManufacturingExecutionBOMDataTable.Rows[Row]["OA_ManagerialEntriesID"].ToString()) == 0)
                    ManufacturingExecutionBOMDataTable.Rows[Row].Delete();
                else
                    if (MyDORVOTRO_Tools.FindInDataTable(ManufacturingExecutionBOMView, "OA_ManagerialEntriesID", ManufacturingExecutionBOMDataTable.Rows[Row]["OA_ManagerialEntriesID"].ToString()) == -1)
                        ManufacturingExecutionBOMDataTable.Rows[Row].Delete();
            }
            bool NewWasAdded = false;
            // Clears pending state on the view first; the view is flagged not-for-update, so only
            // the entries table drives what is saved.
            ManufacturingExecutionBOMView.AcceptChanges();
            for (Row = 0; Row < ManufacturingExecutionBOMView.Rows.Count; Row++)
            {
                NewWasAdded = false;
                int FoundRow = -1;
                // Only positive ids are searched for. A view row with an empty or zero id always
                // yields -1 and therefore a new table row.
                if (MyDORVOTRO_Tools.GetIntValue(ManufacturingExecutionBOMView.Rows[Row]["OA_ManagerialEntriesID"].ToString()) > 0)
                    FoundRow = MyDORVOTRO_Tools.FindInDataTable(ManufacturingExecutionBOMDataTable, "OA_ManagerialEntriesID", ManufacturingExecutionBOMView.Rows[Row]["OA_ManagerialEntriesID"].ToString());
                if (FoundRow == -1)
                    NewWasAdded = true;

                if (NewWasAdded == true)
                {
                    SourceRow = ManufacturingExecutionBOMDataTable.NewRow();
                    // ID is the current _ID, which is 0 for a record not yet saved.
                    SourceRow["OA_TransactionsID"] = ID;
                }
                else
                    SourceRow = ManufacturingExecutionBOMDataTable.Rows[FoundRow];

                if (MyDORVOTRO_Tools.GetIntValue(ManufacturingExecutionBOMView.Rows[Row]["OA_ItemsID"].ToString()) == 0)
                    SourceRow["OA_ItemsID"] = System.DBNull.Value;
                else
                    SourceRow["OA_ItemsID"] = ManufacturingExecutionBOMView.Rows[Row]["OA_ItemsID"];

                if (MyDORVOTRO_Tools.GetIntValue(ManufacturingExecutionBOMView.Rows[Row]["OA_StockUnitsID"].ToString()) == 0)
                    SourceRow["OA_StockUnitsID"] = System.DBNull.Value;
                else
                    SourceRow["OA_StockUnitsID"] = ManufacturingExecutionBOMView.Rows[Row]["OA_StockUnitsID"];

                if (MyDORVOTRO_Tools.GetIntValue(ManufacturingExecutionBOMView.Rows[Row]["OA_CostCentreID"].ToString()) == 0)
                    SourceRow["OA_CostCentreID"] = System.DBNull.Value;
                else
                    SourceRow["OA_CostCentreID"] = ManufacturingExecutionBOMView.Rows[Row]["OA_CostCentreID"];


                SourceRow["Quantity"] = ManufacturingExecutionBOMView.Rows[Row]["Used quantity"];
                SourceRow["SequenceNumber"] = ManufacturingExecutionBOMView.Rows[Row]["SequenceNumber"];
                SourceRow["QuantityForOneProduct"] = ManufacturingExecutionBOMView.Rows[Row]["Quantity for one product"];

                if (MyDORVOTRO_Tools.GetIntValue(ManufacturingExecutionBOMView.Rows[Row]["OA_CostDriverID"].ToString()) == 0)
                    SourceRow["OA_CostDriverID"] = System.DBNull.Value;
                else
                SourceRow["OA_CostDriverID"] = ManufacturingExecutionBOMView.Rows[Row]["OA_CostDriverID"];

                if (NewWasAdded == true)
                    ManufacturingExecutionBOMDataTable.Rows.Add(SourceRow);

            }
            ManufacturingExecutionBOMDataTable.AcceptChanges();

        }

        //--------------------------------------------------
        //EVENTS DECLARATION

        private void OnColumnChanging(object sender, DataColumnChangeEventArgs args)
        {
            if (SecondSetValue)
                return;

            try
            {
                if (ExecutionAlreadyDone())
                {
                    // Setting ProposedValue back to the current cell value cancels the edit
                    // without throwing.
                    args.ProposedValue = args.Row[args.Column.ColumnName];
                    return;
                }
                switch (args.Column.ColumnName)
                {
                    case "OA_ItemsID":
                        if (!SetOA_ItemsID(args.ProposedValue.ToString(), args.Row))
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];//GETS THE VALUE BEFORE EVENT HAPPENED
                            SecondSetValue = true;
                        }
                        break;

                    case "OA_StockUnitsID":
                        if (!SetOA_StockUnitsID(args.ProposedValue.ToString(), args.Row))
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];//GETS THE VALUE BEFORE EVENT HAPPENED
                            SecondSetValue = true;
                        }
                        break;

                    case "OA_CostCentreID":
                        if (!SetOA_CostCentreID(args.ProposedValue.ToString(), args.Row))
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];//GETS THE VALUE BEFORE EVENT HAPPENED
                            SecondSetValue = true;
                        }
                        break;

                    case "OA_ManufacturingExecutionOrderID":
                        if (!SetOA_ManufacturingExecutionOrderID(args.ProposedValue.ToString(), args.Row))
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];//GETS THE VALUE BEFORE EVENT HAPPENED
                            SecondSetValue = true;
                        }
                        break;

                    case "Quantity for one product":
                        if (!SetQuantityForOneProduct(args.ProposedValue.ToString(), args.Row))
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];//GETS THE VALUE BEFORE EVENT HAPPENED
                            SecondSetValue = true;
                        }
                        break;

                    case "Used quantity":
                        if (!SetUsedQuantity(args.ProposedValue.ToString(), args.Row))
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];//GETS THE VALUE BEFORE EVENT HAPPENED
                            SecondSetValue = true;
                        }
                        break;

                    case "OA_CostDriverID":
                        if (!SetOA_CostDriverID(args.ProposedValue.ToString(), args.Row))
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];//GETS THE VALUE BEFORE EVENT HAPPENED
                            SecondSetValue = true;
                        }
                        break;

                    default:
                        break;
                }
            }
            catch
            {

            }
            // Lowering the guard here lets the next separate edit be handled even if a helper left
            // it raised.
            SecondSetValue = false;
        }

        /// <summary>
        /// Derives the per-product figure from the used amount: used 6 with a produced quantity of
        /// 4 gives 1.5. A produced quantity of 0 gives 0, and a used amount of 0 leaves the
        /// per-product figure unchanged. The guard keeps this write from re-entering the handler.
        /// </summary>
        private bool SetUsedQuantity(string NewValue, DataRow CurrentRow)
        {
            SecondSetValue = true;

            if (MyDORVOTRO_Tools.GetDoubleValue(NewValue,8) != 0)
            {
                if (Quantity_ != 0)
                    CurrentRow["Quantity for one product"] = MyDORVOTRO_Tools.GetDoubleValue(NewValue, 8) / Quantity_;
                else
                    CurrentRow["Quantity for one product"] = 0;
            }

            return true;
        }

        /// <summary>
        /// The reverse of SetUsedQuantity: 1.5 per product with a produced quantity of 4 sets "Used
        /// quantity" to 6. If either value is zero, "Used quantity" is left as it was.
        /// </summary>
        private bool SetQuantityForOneProduct(string NewValue, DataRow CurrentRow)
        {
            SecondSetValue = true;

            if (MyDORVOTRO_Tools.GetDoubleValue(NewValue,8) != 0 && Quantity_ != 0)
            {
                CurrentRow["Used quantity"] = Quantity_ * MyDORVOTRO_Tools.GetDoubleValue(NewValue,8);
            }

            return true;
        }

        /// <summary>
        /// A cost driver is accepted only if it belongs to the row's material: the driver's
        /// OA_ItemsID is compared as text with the row's. For example, driver 7 on item 12 is
        /// refused on a row for item 15, and the handler restores the old value. Clearing the
        /// driver clears its description.
        /// </summary>
        private bool SetOA_CostDriverID(string NewValue, DataRow CurrentRow)
        {
            SecondSetValue = true;

            if (NewValue != "" && NewValue != "0")
            {
                string OA_ItemsID = MyDORVOTRO_Tools.GetValue("OA_ItemsID", "OA_CostDriver",
                                        "[OA_CostDriverID]=" + MyDORVOTRO_Tools.GetIntValue(NewValue)
                                        , ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

                if (OA_ItemsID != CurrentRow["OA_ItemsID"].ToString())
                {
                    return false;
                }

                CurrentRow["Cost driver"] = MyDORVOTRO_Tools.GetValue("Description", "OA_CostDriver",
                                        "[OA_CostDriverID]=" + MyDORVOTRO_Tools.GetIntValue(NewValue)
                                        , ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }

            else
            {
                CurrentRow["Cost driver"] = "";
            }

            return true;
        }

        /// <summary>
        /// Copies code, name, unit id and unit from the item while the guard is up, so the unit
        /// change does not trigger material rescaling. A cost driver belonging to another item is
        /// reset. If the item cannot be loaded the id is still accepted and the other columns keep
        /// their values. Clearing the id wipes every related column.
        /// </summary>
        private bool SetOA_ItemsID(string NewValue, DataRow CurrentRow)
        {
            SecondSetValue = true;
            if (NewValue != "" && NewValue != "0")
            {
                if(MyItem.GetByID(MyDORVOTRO_Tools.GetIntValue(NewValue), ActiveDatabase))
                {
                    CurrentRow["Code"] = MyItem.Code;
                    CurrentRow["Material name"] = MyItem.Name;
                    CurrentRow["OA_StockUnitsID"] = MyItem.OA_StockUnitsID;
                    CurrentRow["Unit"] = MyItem.Unit;
                    
                    if(MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_CostDriverID"].ToString())!=0)
                    {
                        string OA_ItemsID = MyDORVOTRO_Tools.GetValue("OA_ItemsID", "OA_CostDriver",
                                        "[OA_CostDriverID]=" + MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_CostDriverID"].ToString())
                                        , ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

                        if (OA_ItemsID != NewValue)
                        {
                            CurrentRow["OA_CostDriverID"] = 0;
                            CurrentRow["Cost driver"] = "";
                        }
                    }

                }
            }
            else
            {
                CurrentRow["Code"] = "";
                CurrentRow["Material name"] = "";
                CurrentRow["OA_StockUnitsID"] = 0;
                CurrentRow["Unit"] = "";
                CurrentRow["OA_CostDriverID"] = 0;
                CurrentRow["Cost driver"] = "";
            }
            return true;
        }

        /// <summary>
        /// Inside ColumnChanging the row still holds the old unit, so the factor converts from old
        /// to new. The guard is dropped around the per-product write so SetQuantityForOneProduct
        /// recomputes "Used quantity". For example, 2 per product with a factor of 0.5 becomes 4,
        /// and with a produced quantity of 10 "Used quantity" becomes 40.
        /// </summary>
        private bool SetOA_StockUnitsID(string NewValue, DataRow CurrentRow)
        {
            SecondSetValue = true;
            if (NewValue != "" && NewValue != "0")
            {
                StockRegisterRate = MyItem.StockRegisterRateDifference(MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString())
                    , MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_StockUnitsID"].ToString())
                    , MyDORVOTRO_Tools.GetIntValue(NewValue),ActiveDatabase);

                CurrentRow["Unit"] = MyDORVOTRO_Tools.GetValue("Unit", "OA_StockUnits"
                                        , "[OA_StockUnitsID]=" + MyDORVOTRO_Tools.GetIntValue(NewValue)
                                        , ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                double Quantity = MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Quantity for one product"].ToString(),8);
                SecondSetValue = false;
                CurrentRow["Quantity for one product"] = Quantity / StockRegisterRate;
                SecondSetValue = true;
            }
            else
            {
                CurrentRow["Unit"] = "";
            }
            return true;
        }

        /// <summary>
        /// Fills the display name for the chosen cost centre, or clears it when the id is empty or
        /// 0.
        /// </summary>
        private bool SetOA_CostCentreID(string NewValue, DataRow CurrentRow)
        {
            SecondSetValue = true;

            if (NewValue != "" && NewValue != "0")
            {
                CurrentRow["Cost centre name"] = MyDORVOTRO_Tools.GetValue("Name", "OA_CostCentre",
                                        "[OA_CostCentreID]=" + MyDORVOTRO_Tools.GetIntValue(NewValue)
                                        , ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout
                                        , ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
            else
            {
                CurrentRow["Cost centre name"] = "";
            }
            return true;
        }

        /// <summary>
        /// A local order object is used, so the field myManufacturingExecutionOrder kept for AddNew
        /// is not disturbed. The order's date and number are written as text, and blanked when the
        /// order is missing or cleared.
        /// </summary>
        private bool SetOA_ManufacturingExecutionOrderID(string NewValue, DataRow CurrentRow)
        {
            SecondSetValue = true;

            if (NewValue != "" && NewValue != "0")
            {
                ManufacturingExecutionOrder myManufacturingExecutionOrder=new ManufacturingExecutionOrder();
                if (myManufacturingExecutionOrder.GetByID(MyDORVOTRO_Tools.GetIntValue(NewValue), ActiveDatabase))
                {
                    CurrentRow["Execution order date"] = myManufacturingExecutionOrder.Date.ToString();
                    CurrentRow["Execution order document number"] =myManufacturingExecutionOrder.DocumentNumber.ToString();
                }
                else
                {
                    CurrentRow["Execution order date"] = "";
                    CurrentRow["Execution order document number"] ="";
                }
            }
            else
            {
                CurrentRow["Execution order date"] = "";
                CurrentRow["Execution order document number"] = "";

            }
            return true;
        }

        //Wstrzykiwanie kodu produkcji
        //Wstrzykiwanie miejsca kosztów
        //Wstrzykiwanie numeru lp.

        private void OnTableNewRow(object sender, DataTableNewRowEventArgs args)
        {

            if (ExecutionAlreadyDone())
            {
                return;
            }

            if (ManufacturingExecutionBOMView.Rows.Count == 0)
            {
                args.Row["SequenceNumber"] = 1;
                args.Row["OA_TransactionsID"] = _ID;
                args.Row["OA_CostCentreID"] = _OA_CostCentreID;
                args.Row["Cost centre name"] = _CostCentreName;
            }
            else
            {
                int OA_CostCentreID = _OA_CostCentreID;
                string CostCentreName = _CostCentreName;
                int SequenceNumber = 0;

                for (int i = 0; i < ManufacturingExecutionBOMView.Rows.Count; i++)
                {
                    if (MyDORVOTRO_Tools.GetIntValue(ManufacturingExecutionBOMView.Rows[i]["SequenceNumber"].ToString()) > SequenceNumber)
                        SequenceNumber = MyDORVOTRO_Tools.GetIntValue(ManufacturingExecutionBOMView.Rows[i]["SequenceNumber"].ToString());

                    OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(ManufacturingExecutionBOMView.Rows[i]["OA_CostCentreID"].ToString());
                    CostCentreName = ManufacturingExecutionBOMView.Rows[i]["Cost centre name"].ToString();
                }
                args.Row["SequenceNumber"] = SequenceNumber + 1;
                args.Row["OA_TransactionsID"] = _ID;
                args.Row["OA_CostCentreID"] = OA_CostCentreID;
                args.Row["Cost centre name"] = CostCentreName;


            }
        }

        /// <summary>
        /// Attached to RowDeleted. Once entries exist, the deleted row is restored with
        /// RejectChanges, so the material list cannot shrink.
        /// </summary>
        private void OnRowDeleting(object sender, DataRowChangeEventArgs args)
        {
            if (ExecutionAlreadyDone())
            {
                args.Row.RejectChanges();
            }
        }


        /// <summary>
        /// Looks up the transaction type by the GUID field; 0 means no matching row, which is
        /// logged and returned as false so SetProperties skips writing.
        /// </summary>
        private bool GetTransactionTypeForManufacturingExecution()
        {
            OA_TransactionTypesID =MyDORVOTRO_Tools.GetIntValue( MyDORVOTRO_Tools.GetValue("OA_TransactionTypesID", "OA_TransactionTypes",
                                    "[GUID]=N'" + GUID + "'"
                                    , ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());

            if (OA_TransactionTypesID == 0)
            {
                ActiveDatabase.ErrorAdd(0, "Can not get data!",
                                "Unable to define transaction type for bank transfers ([GUID]='" + GUID + "') !",
                                MyDORVOTRO_Tools.ErrorCommand,
                                ErrorTypeENUM.ErrorType_Error,
                                Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                return false;
            }

            return true;
        }

        //Przeliczanie ilości wykorzystanych materiałów do produkcji jeden sztuki po zmianie 
        //miary instokowej produktu
        private void RecalculateMaterialQuantityForOneProduct()
        {
            StockRegisterRate = MyItem.StockRegisterRateDifference(_OA_ItemsID, _PrevOA_StockUnitsID,
                                                    _OA_StockUnitsID,ActiveDatabase);

            for (int i = 0; i < ManufacturingExecutionBOMView.Rows.Count; i++)
            {
                double Quantity = MyDORVOTRO_Tools.GetDoubleValue(ManufacturingExecutionBOMView.Rows[i]["Quantity for one product"].ToString(),8) * StockRegisterRate;                
                ManufacturingExecutionBOMView.Rows[i]["Quantity for one product"] = Quantity;

            }
        }

        /// <summary>
        /// Removes posted entries from every transaction of an order. The transactions are read
        /// sorted by date and id and processed from last to first. Each one is loaded into
        /// BOTransaction, its entry list is emptied and it is saved with Update(true,true). No
        /// enclosing transaction is opened here, so a failure part-way leaves the later
        /// transactions already cleared.
        /// </summary>
        public bool ClearExecutionOrderEntries(int OA_ManufacturingExecutionOrderID, DataBase pActiveDataBase)
        {
            ActiveDatabase = pActiveDataBase;


            ExecutData = new DORVOTRO_Tools.SaveDataToDatabasestruct[0 + 1];
            ExecutDataTable = new DataTable[0 + 1];
            ExecutData[0].SQL_SELECT_String =
            "SELECT [OA_TransactionsID]"+
            " FROM [OA_Transactions]";
            ExecutData[0].WHERE_String = "WHERE [OA_ManufacturingExecutionOrderID]=" + OA_ManufacturingExecutionOrderID;
            ExecutData[0].ORDERBY_String = "[TransactionDate],[OA_TransactionsID]";
        
            if(!MyDORVOTRO_Tools.ReadDataFromDatabase(((int)ActionTypeENUM.ActionType_Update),ExecutData,ExecutDataTable
                                ,ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans
                                ,ActiveDatabase.DBConnection, ActiveDatabase.oTrans
                                ,ActiveDatabase.CommandTimeout))
            {
                 ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand
                     , ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                     this.GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                 return false;
                        
            }

            for (int i = ExecutDataTable[0].Rows.Count-1; i >=0; i--)
            {            
                if (!BOTransaction.Get( MyDORVOTRO_Tools.GetIntValue(ExecutDataTable[0].Rows[i]["OA_TransactionsID"].ToString()),ActiveDatabase))
                    return false;

                 BOTransaction.EntriesListView.Rows.Clear();

                 if (!BOTransaction.Update(true,true))
                     return false;
            }

            return true;
        }

        /// <summary>
        /// Same clearing step for a single transaction; nothing is read through the descriptor
        /// arrays.
        /// </summary>
        public bool ClearExecutionEntries(int OA_TransactionsID, DataBase pActiveDataBase)
        {

            if (!BOTransaction.Get(OA_TransactionsID, pActiveDataBase))
                return false;

            BOTransaction.EntriesListView.Rows.Clear();

            if (!BOTransaction.Update(true,true))
                return false;

            return true;
        }

        //Create Manufacturing Execution Entries or recalculate Product Cost
        public bool CreateTransaction(int OA_ManufacturingExecutionOrderID, DataBase pActiveDataBase)
        {
            ActiveDatabase = pActiveDataBase;

            ExecutData = new DORVOTRO_Tools.SaveDataToDatabasestruct[0 + 4];
            ExecutDataTable = new DataTable[0 + 4];
            ExecutData[0].SQL_SELECT_String =
            "SELECT"+
             " [T].[Delay],[T].[TransactionDate],[T].[OA_TransactionsID],[T].[OA_ItemsID],[T].[Quantity],[T].[OA_StockUnitsID],[T].[OA_CostCentreID],"+
	         "[I].[Code] AS [Item code],[I].[Name] AS [Item name],[A].[Account]"+
            "FROM [OA_Accounts] AS [A] RIGHT JOIN"+
            "("+
                "[OA_Items] AS [I] RIGHT JOIN [OA_Transactions] AS [T]"+
                "ON [I].[OA_ItemsID]=[T].[OA_ItemsID]"+
                ") ON [A].[OA_AccountsID]=[I].[OA_AccountsID] ";
            ExecutData[0].WHERE_String = "WHERE [T].[OA_ManufacturingExecutionOrderID]=" + OA_ManufacturingExecutionOrderID;
            ExecutData[0].ORDERBY_String = "[T].[TransactionDate],[T].[OA_TransactionsID]";
                 
            // Joined with the item type and account so CreateMaterialEntries can tell services
            // from stock items and find each material's account.
            ExecutData[1].SQL_SELECT_String =
                "SELECT [E].[OA_ItemsID],[E].[Quantity],[E].[OA_StockUnitsID],[E].[OA_CostCentreID],[E].[OA_TransactionsID],[E].[SequenceNumber],[E].[OA_ManagerialEntriesID],[A].[Account],[I].[ItemType]"+
                " FROM "+
                    " [OA_Transactions] AS [T] RIGHT JOIN"+
                    " (" +
                        "[OA_Accounts] AS [A] RIGHT JOIN" +
                        "("+
                        "[OA_Items] AS [I] RIGHT JOIN [OA_ManagerialEntries] AS [E]"+
                        "ON [I].[OA_ItemsID]=[E].[OA_ItemsID]"+
                        ") ON [A].[OA_AccountsID]=[I].[OA_AccountsID]" +
                    ") ON [T].[OA_TransactionsID]=[E].[OA_TransactionsID]" +
                    "  ";
            ExecutData[1].WHERE_String = "WHERE [T].[OA_ManufacturingExecutionOrderID]=" + OA_ManufacturingExecutionOrderID;

            ExecutData[2].SQL_SELECT_String = "SELECT [OA_AccountsID],[NumericDocumentNumber],[RedistributeTotalCost] FROM [OA_ManufacturingExecutionOrder]";
            ExecutData[2].WHERE_String = "WHERE [OA_ManufacturingExecutionOrderID]=" + OA_ManufacturingExecutionOrderID;
            
            // The same FieldDouble column is aliased three times only to create typed working
            // columns; InitAdditionalFiledValues zeroes them before any calculation.
            ExecutData[3].SQL_SELECT_String =
                 "SELECT "+
                 "[IM].[Code] AS [Material code],[IM].[Name] AS [Material name],[IM].[OA_AccountsID] AS [OA_AccountsIDMaterial],"+
                 "[IP].[Code] AS [Product code],[IP].[Name] AS [Product name],"+
                 "[CDM].[OA_CostDriverID] AS [OA_CostDriverID],[CDM].[OA_ItemsID] AS [OA_ItemsIDMaterial],[CDM].[FieldDouble] AS [Quantity in register unit],"+
                 "[CDM].[FieldDouble] AS [Coefficient in register unit],"+
                 "[CDM].[FieldDouble] AS [Prime cost],[CDM].[Description],"+
                 "[CDP].[OA_ItemsID] AS [OA_ItemsIDProduct],[CDP].[Coefficient],"+
                 "[CDP].[OA_StockUnitsID] AS [OA_StockUnitsIDProduct],[CDP].[Quantity] AS [Quantity],"+
                 "[S].[Unit] AS [Unit],[IS].[Unit] AS [Register unit] "+
                 "FROM [OA_StockUnits] AS [IS] RIGHT JOIN "+
                 " [OA_StockUnits] AS [S] RIGHT JOIN [OA_Items] AS [IP] RIGHT JOIN [OA_Items] AS [IM] RIGHT JOIN [OA_CostDriver] AS [CDM] RIGHT JOIN "+
                "[OA_CostDriverProducts] AS [CDP]"+
                " ON [CDM].[OA_CostDriverID]=[CDP].[OA_CostDriverID] "+
                "ON [IM].[OA_ItemsID]=[CDM].[OA_ItemsID] ON [IP].[OA_ItemsID]=[CDP].[OA_ItemsID] ON [S].[OA_StockUnitsID]=[CDP].[OA_StockUnitsID] "+
                "ON [IS].[OA_StockUnitsID]=[IP].[OA_StockUnitsID] ";
            // Restricts cost drivers to those that appear on material rows of this order's
            // transactions.
            ExecutData[3].WHERE_String =
                 " WHERE [CDM].[OA_CostDriverID] IN (SELECT [OA_CostDriverID] FROM [OA_ManagerialEntries] AS [E] WHERE [E].[OA_TransactionsID] IN "+
                "(SELECT [OA_TransactionsID] FROM [OA_Transactions] WHERE [OA_ManufacturingExecutionOrderID]=" + OA_ManufacturingExecutionOrderID + "))";

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(((int)ActionTypeENUM.ActionType_Update), ExecutData, ExecutDataTable
                                , ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans
                                , ActiveDatabase.DBConnection, ActiveDatabase.oTrans
                                , ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand
                    , ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                    this.GetType().Name, "CreateTransaction", "DORVOTRO_Accounting");
                return false;
            }

            ExecutDt = ExecutDataTable[0];
            CostDrivertDt = ExecutDataTable[3];

            // The cost tables are emptied and the driver work columns zeroed before Execute,
            // because Execute only adds to them.
            CreateMaterialCosts();
            CreateProductCost();
            InitAdditionalFiledValues();

            // Needs an order row with a positive work-in-process account id; this also guarantees
            // the order-header row that Execute reads below. Order 0 skips the check.
            if (!CheckWorkInProcessOA_AccountsID(ExecutDataTable[2],OA_ManufacturingExecutionOrderID))
                return false;

                //Calculation innerprime cost from production
                for (int i = 0; i < ExecutDataTable[0].Rows.Count; i++)
                {
                    // Every transaction gets the order's work-in-process account and document
                    // number from the first order-header row.
                    if(!Execute(ExecutDataTable[0], i,ExecutDataTable[1] 
                        , MyDORVOTRO_Tools.GetIntValue(ExecutDataTable[2].Rows[0]["OA_AccountsID"].ToString())
                        , MyDORVOTRO_Tools.GetIntValue(ExecutDataTable[2].Rows[0]["NumericDocumentNumber"].ToString())))
                        return false;
                }

                string ErrorText;
                // Cost distribution needs the order row. Its RedistributeTotalCost flag picks the
                // quantity-only split in FillProductCosts, and a failure reports the collected
                // ErrorText.
                if (ExecutDataTable[2].Rows.Count != 0)
                {
                    ErrorText = "";
                    if (!SetProductsPrimeCosts(MyDORVOTRO_Tools.GetBooleanValue(ExecutDataTable[2].Rows[0]["RedistributeTotalCost"].ToString())
                                                , MyDORVOTRO_Tools.GetIntValue(ExecutDataTable[2].Rows[0]["NumericDocumentNumber"].ToString())
                                                ,ref ErrorText))
                    {
                        ActiveDatabase.ErrorAdd(51229, "", ErrorText
                         , "", ErrorTypeENUM.ErrorType_Error
                         , Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                         this.GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                        return false;
                    }
                }

                // Only transactions producing a positive quantity receive a product cost in their
                // debit entries.
                DataRow[] PositiveTransactions=ExecutDt.Select("Quantity>0");

                for (int i = 0; i < PositiveTransactions.Length; i++)
                {
                    if (!SetProductCost(PositiveTransactions[i]))
                        return false;
                }
            return true;

        }

        /// <summary>
        /// Starts all three working columns at 0 for every driver row, so the later sums begin from
        /// zero.
        /// </summary>
        private void InitAdditionalFiledValues()
        {
            foreach (DataRow DriverRow in CostDrivertDt.Rows)
            {
                DriverRow["Quantity in register unit"] = 0;
                DriverRow["Coefficient in register unit"] = 0;
                DriverRow["Prime cost"] = 0;
            }
        }

        /// <summary>
        /// Reloads the transaction. For each debit entry with positive "Debit stock" for the
        /// produced item, it sets "Debit amount" to that stock quantity's share of the product
        /// cost. The transaction is saved even when the produced quantity is 0 and nothing changed.
        /// </summary>
        private bool SetProductCost(DataRow ExecutRow)
        {
            if(!BOTransaction.Get(MyDORVOTRO_Tools.GetIntValue(ExecutRow["OA_TransactionsID"].ToString()),ActiveDatabase))
                return false;

            if (MyDORVOTRO_Tools.GetDoubleValue(ExecutRow["Quantity"].ToString(),8) != 0)
            {
                for (int i = 0; i < BOTransaction.EntriesListView.Rows.Count; i++)
                {
                    if (MyDORVOTRO_Tools.GetDoubleValue(BOTransaction.EntriesListView.Rows[i]["Debit stock"].ToString(),8) > 0)
                    {
                           int OA_ItemsID = MyDORVOTRO_Tools.GetIntValue(BOTransaction.EntriesListView.Rows[i]["OA_ItemsID"].ToString());

                        if(OA_ItemsID==MyDORVOTRO_Tools.GetIntValue(ExecutRow["OA_ItemsID"].ToString()))
                        {
                            double Cost=GetRowInMaterialCostsAndCostDrivertDt(OA_ItemsID,MyDORVOTRO_Tools.GetDoubleValue(BOTransaction.EntriesListView.Rows[i]["Debit stock"].ToString(),8));
                            
                            BOTransaction.EntriesListView.Rows[i]["Debit amount"] = Cost;
                        }
                    }
                }
            }

            if(!BOTransaction.Update(true,true))
                return false;

            return true;
        }

        /// <summary>
        /// Unit cost is (cost by driver + direct cost) / total quantity in register units,
        /// multiplied by the given quantity and rounded to 8 places. For example, 50 + 100 over 30
        /// units gives 5, so 12 units cost 60. A zero quantity, an unknown product or a zero total
        /// returns 0.
        /// </summary>
        private double GetRowInMaterialCostsAndCostDrivertDt(int ProductOA_ItemsID,double ProductQuantity)
        {
            if(ProductQuantity==0)
                return 0;

            DataRow[] ProductCostRow = ProductCostDt.Select("[OA_ItemsID]=" + ProductOA_ItemsID );
            if (ProductCostRow.Length == 0 )
                return 0;

            if (MyDORVOTRO_Tools.GetDoubleValue(ProductCostRow[0]["Total quantity in register unit"].ToString(),8) == 0)
                return 0;

            return Math.Round((MyDORVOTRO_Tools.GetDoubleValue(ProductCostRow[0]["Prime cost by cost driver"].ToString(), 8)
                        + MyDORVOTRO_Tools.GetDoubleValue(ProductCostRow[0]["Direct prime cost"].ToString(), 8))
                       / MyDORVOTRO_Tools.GetDoubleValue(ProductCostRow[0]["Total quantity in register unit"].ToString(), 8)
                       * ProductQuantity, 8);
        
        }


        /// <summary>
        /// Flags materials that carry cost but whose drivers reach no produced product, which would
        /// leave that cost undistributed.
        /// </summary>
        private bool CheckRedistributinRezult()
        {
            DataRow[] RedistributinRezult = MaterialCostDt.Select("[Total coefficient]=0 AND [Total prime cost]>0");
            if (RedistributinRezult.Length != 0)
            {
                ActiveDatabase.ErrorAdd(51182, "", "[OA_ManufacturingExecutionOrderID]=" + OA_ManufacturingExecutionOrderID
                        , "", ErrorTypeENUM.ErrorType_Error
                        , Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                        this.GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The order matters: register-unit coefficients feed the per-material coefficient totals,
        /// which in turn weight the split in FillProductCosts.
        /// </summary>
        private bool SetProductsPrimeCosts(bool RedistributeTotalCost,int ExecutionDocumentNumber,ref string ErrorText)
        {
            FillCostDrivertDt();
            FillTotalCoefficient();
            return FillProductCosts( RedistributeTotalCost ,ExecutionDocumentNumber,ref ErrorText);
        }

        /// <summary>
        /// Rows are processed sorted by product id, and the product item is reloaded only when the
        /// id changes. The conversion factor comes from the driver's product unit. "Quantity in
        /// register unit" is Quantity × factor, and "Coefficient in register unit" is Coefficient
        /// divided by that, or 0 when it is 0. For example, quantity 4 with factor 2.5 gives 10,
        /// and coefficient 5 then gives 0.5.
        /// </summary>
        private void FillCostDrivertDt()
        {
            DataRow[] Drivers = CostDrivertDt.Select("", "[OA_ItemsIDProduct]");

            string ProductOA_ItemsID = "";
            double UnitQuantityInRegisterUnit = 1;
            foreach (DataRow CostDriverRow in Drivers)
            {
                if (ProductOA_ItemsID != CostDriverRow["OA_ItemsIDProduct"].ToString())
                {
                    if (!MyItem.Get(MyDORVOTRO_Tools.GetIntValue(CostDriverRow["OA_ItemsIDProduct"].ToString()),ActiveDatabase))
                    {
                        UnitQuantityInRegisterUnit = 0;
                    }
                    ProductOA_ItemsID = CostDriverRow["OA_ItemsIDProduct"].ToString();
                }

                UnitQuantityInRegisterUnit = MyItem.StockRegisterRate (MyDORVOTRO_Tools.GetIntValue(CostDriverRow["OA_StockUnitsIDProduct"].ToString()));

                CostDriverRow["Quantity in register unit"] = MyDORVOTRO_Tools.GetDoubleValue(CostDriverRow["Quantity"].ToString(), 8) * UnitQuantityInRegisterUnit;
                if (MyDORVOTRO_Tools.GetDoubleValue(CostDriverRow["Quantity in register unit"].ToString(), 8) != 0)
                    CostDriverRow["Coefficient in register unit"] = MyDORVOTRO_Tools.GetDoubleValue(CostDriverRow["Coefficient"].ToString(), 8) / MyDORVOTRO_Tools.GetDoubleValue(CostDriverRow["Quantity in register unit"].ToString(), 8);
                else
                    CostDriverRow["Coefficient in register unit"] = 0;
            }
            CostDrivertDt.AcceptChanges();
        }

        /// <summary>
        /// For each material, sums the register-unit coefficients of its drivers whose product was
        /// actually produced, that is, present in ProductCostDt. For example, drivers at 0.5 and
        /// 1.5 for two produced products give 2.0; a driver for an unproduced product adds nothing.
        /// </summary>
        private void FillTotalCoefficient()
        {
            foreach (DataRow MaterialRow in MaterialCostDt.Rows) // dla każdego materiału z dokuentu księgowego
            {
                DataRow[] Drivers = CostDrivertDt.Select("[OA_ItemsIDMaterial]=" + MaterialRow["OA_ItemsID"].ToString());  // wsyzsytkie sterowniki kosztów dla danego materiału

                foreach (DataRow CostDriverRow in Drivers)
                {
                    DataRow[] Products = ProductCostDt.Select("[OA_ItemsID]=" + CostDriverRow["OA_ItemsIDProduct"].ToString());  // sprawdź czy produkt, koszt kosztodriwera wogóle znajduje się wefekscie produkcji
                    if (Products.Length != 0)
                    {
                        MaterialRow["Total coefficient"] = MyDORVOTRO_Tools.GetDoubleValue(MaterialRow["Total coefficient"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(CostDriverRow["Coefficient in register unit"].ToString(), 8);
                    }
                }
            }
            CostDrivertDt.AcceptChanges();
        }

        /// <summary>
        /// With no drivers and RedistributeTotalCost set, all direct costs are pooled and shared by
        /// quantity. Otherwise each material's cost is split over its drivers by coefficient share
        /// and added to the product's driver cost. Total cost is then direct plus driver cost, and
        /// unit cost is total over quantity. It returns false if some material found no produced
        /// product to take its cost.
        /// </summary>
        private bool FillProductCosts(bool RedistributeTotalCost,int ExecutionDocumentNumber,ref string ErrorText)
        {
            bool CostriverExistingInProduction = true;
            double TotalDirectCost = 0;
            double TotalDirectQuantity = 0;

            //Jeżeli requested caclculation innerprime cost from production only by quantity and just add cost that was given by account
            if (CostDrivertDt.Rows.Count == 0 && RedistributeTotalCost!=false)
            {
                // aby otrzymać wyniki spełniające sumę produkcji dodatkowo zgodna z rodzajem księgowania
                foreach (DataRow ProductRow in ProductCostDt.Rows)
                {

                    // For example, products with direct cost 100 at 10 units and 20 at 30 units
                    // pool to 120 over 40 units. The rewrite below then gives them 30 and 90, both
                    // at 3 per unit.
                    TotalDirectCost = Math.Round(TotalDirectCost + MyDORVOTRO_Tools.GetDoubleValue(ProductRow["Direct prime cost"].ToString(), 8), 8);
                    TotalDirectQuantity = Math.Round(TotalDirectQuantity + MyDORVOTRO_Tools.GetDoubleValue(ProductRow["Total quantity in register unit"].ToString(), 8), 8);
                }

                foreach (DataRow ProductRow in ProductCostDt.Rows)
                {
                    if (TotalDirectQuantity != 0)
                        ProductRow["Direct prime cost"] = Math.Round(TotalDirectCost * MyDORVOTRO_Tools.GetDoubleValue(ProductRow["Total quantity in register unit"].ToString(), 8)
                                                         / TotalDirectQuantity, 8);
                    else
                        ProductRow["Direct prime cost"] = 0;

                    ProductRow["Total prime cost"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(ProductRow["Direct prime cost"].ToString(), 8), 8);

                    if (MyDORVOTRO_Tools.GetDoubleValue(ProductRow["Total quantity in register unit"].ToString(), 8) != 0)
                        ProductRow["Unit prime cost"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(ProductRow["Direct prime cost"].ToString(), 8)
                                                         / MyDORVOTRO_Tools.GetDoubleValue(ProductRow["Total quantity in register unit"].ToString(), 8), 8);
                    else
                        ProductRow["Unit prime cost"] = 0;
                }
            }
            else
            {
                foreach (DataRow MaterialRow in MaterialCostDt.Rows) // dla każdego materiału z dokuentu księgowego
                {
                    bool IsCostRedistributed = false;
                    double TotalCoefficient = MyDORVOTRO_Tools.GetDoubleValue(MaterialRow["Total coefficient"].ToString(), 8);
                    double MaterialOA_ItemsIDTotalPrimeCost = MyDORVOTRO_Tools.GetDoubleValue(MaterialRow["Total prime cost"].ToString(), 8);
                    DataRow[] Drivers = CostDrivertDt.Select("[OA_ItemsIDMaterial]=" + MaterialRow["OA_ItemsID"].ToString());  // wsyzsytkie sterowniki kosztów dla danego materiału

                    for (int i = 0; i < Drivers.Length; i++)
                    {
                        DataRow[] Products = ProductCostDt.Select("[OA_ItemsID]=" + Drivers[i]["OA_ItemsIDProduct"].ToString());  // sprawdź czy produkt, koszt kosztodriwera wogóle znajduje się wefekscie produkcji
                        if (Products.Length != 0) // jeżeli znajduje się w efekcie produkcji
                        {
                            IsCostRedistributed = true;
                            // Driver share equals material cost × driver coefficient / total
                            // coefficient. For example, 200 split over coefficients 0.5 and 1.5
                            // gives 50 and 150; a zero total coefficient gives 0.
                            Drivers[i]["Prime cost"] = TotalCoefficient != 0 ? Math.Round(MaterialOA_ItemsIDTotalPrimeCost * MyDORVOTRO_Tools.GetDoubleValue(Drivers[i]["Coefficient in register unit"].ToString(), 8) / TotalCoefficient, 8) : 0;
                            Products[0]["Prime cost by cost driver"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(Products[0]["Prime cost by cost driver"].ToString(), 8)
                                                + MyDORVOTRO_Tools.GetDoubleValue(Drivers[i]["Prime cost"].ToString(), 8), 8);

                            Products[0]["Total prime cost"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(Products[0]["Direct prime cost"].ToString(), 8)
                                               + MyDORVOTRO_Tools.GetDoubleValue(Products[0]["Prime cost by cost driver"].ToString(), 8), 8);
                            if (MyDORVOTRO_Tools.GetDoubleValue(Products[0]["Total quantity in register unit"].ToString(), 8) != 0)
                                Products[0]["Unit prime cost"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(Products[0]["Total prime cost"].ToString(), 8)
                                                                            / MyDORVOTRO_Tools.GetDoubleValue(Products[0]["Total quantity in register unit"].ToString(), 8), 8);

                        }
                        else
                        {
                            // ErrorText keeps only the last unmatched driver and reaches the
                            // caller through ref. The return value depends only on whether each
                            // material redistributed to at least one product.
                            ErrorText = "<T>Product in cost driver does not exist in manufacturing execution!</T>\n" +
                                        "<T>Product</T> " +
                                        "[" + Drivers[i]["Product code"].ToString() + "] " + Drivers[i]["Product name"].ToString()
                                        + "\n<T>Maretial</T> " +
                                        "[" + Drivers[i]["Material code"].ToString() + "] " + Drivers[i]["Material name"].ToString()
                                        + "\n<T>Execution order</T> " +
                                         "[" + ExecutionDocumentNumber + "]";
                        }
                    }

                    if (!IsCostRedistributed)
                        CostriverExistingInProduction = false;
                }
            }

            MaterialCostDt.AcceptChanges();
            ProductCostDt.AcceptChanges();
            CostDrivertDt.AcceptChanges();
            return CostriverExistingInProduction;
        }

        /// <summary>
        /// Creates the columns on the first run and afterwards only removes rows, so the schema
        /// persists. The GetDataTable methods use the column count to tell whether a cost run has
        /// happened.
        /// </summary>
        private void CreateMaterialCosts()
        {
            if (MaterialCostDt.Columns.Count == 0)
            {
                MaterialCostDt.Columns.Add("OA_ItemsID", typeof(int));
 
                MaterialCostDt.Columns.Add("Code", typeof(string));
                MaterialCostDt.Columns.Add("Name", typeof(string));
           
                MaterialCostDt.Columns.Add("Total prime cost", typeof(double));
                MaterialCostDt.Columns.Add("Total coefficient", typeof(double));

            }
            else
            {
                MaterialCostDt.Clear();
            }
        }

        /// <summary>
        /// Same pattern as CreateMaterialCosts for the product table.
        /// </summary>
        private void CreateProductCost()
        {
            if (ProductCostDt.Columns.Count == 0)
            {
                ProductCostDt.Columns.Add("OA_ItemsID", typeof(int));
                ProductCostDt.Columns.Add("Code", typeof(string));
                ProductCostDt.Columns.Add("Name", typeof(string));

                ProductCostDt.Columns.Add("OA_StockUnitsID", typeof(int));
                ProductCostDt.Columns.Add("Total quantity in register unit", typeof(double));

                ProductCostDt.Columns.Add("Direct prime cost", typeof(double));
                ProductCostDt.Columns.Add("Prime cost by cost driver", typeof(double));
                ProductCostDt.Columns.Add("Total prime cost", typeof(double));
                ProductCostDt.Columns.Add("Unit prime cost", typeof(double));

            }
            else
            {
                ProductCostDt.Clear();
            }
        }


        /// <summary>
        /// The table argument is the order-header result, and column 0 is its OA_AccountsID. An
        /// empty result or an account id of 0 or less logs an error, while order 0 passes
        /// unchecked.
        /// </summary>
        private bool CheckWorkInProcessOA_AccountsID(DataTable ExecutDataTable,int OA_ManufacturingExecutionOrderID)
        {
            if (OA_ManufacturingExecutionOrderID == 0)
            {
                return true;
            }

            bool WorkInProcessOA_AccountsIDExist = false;

            if (ExecutDataTable.Rows.Count>0)
            {
                if (MyDORVOTRO_Tools.GetIntValue(ExecutDataTable.Rows[0][0].ToString()) > 0)
                {
                    WorkInProcessOA_AccountsIDExist = true;
                }
            }

            if (!WorkInProcessOA_AccountsIDExist)
            {
                ActiveDatabase.ErrorAdd(51182, "", "<T>Specify Work in process account in manufacturing execution orde record.</T>\n" 
                        + "[OA_ManufacturingExecutionOrderID]=" + OA_ManufacturingExecutionOrderID
                        , "", ErrorTypeENUM.ErrorType_Error
                        , Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                        this.GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                return false;
            }

            return true;
        
        }

        /// <summary>
        /// Delayed transactions are skipped entirely, so they post nothing and add no cost. A
        /// transaction that already has entries is re-costed from those entries. Otherwise entries
        /// are built from its material rows with positive quantity, ordered by SequenceNumber.
        /// </summary>
        private bool Execute(DataTable ExecutDataTable, int Index, DataTable MaterialDataTable,int WorkInProcessOA_AccountsID
            ,int ExecutionDocumentNumber)
        {

                    if (MyDORVOTRO_Tools.GetBooleanValue(ExecutDataTable.Rows[Index]["Delay"].ToString()))
                    {
                        return true;
                    }

                    if (!BOTransaction.Get(MyDORVOTRO_Tools.GetIntValue(ExecutDataTable.Rows[Index]["OA_TransactionsID"].ToString()),ActiveDatabase))
                        return false;

                    if (BOTransaction.HasEntries)
                    {
                        //Podlega odczytaniu ewentualnych wpisów materiałów MarterialCostDt z istniejącego odpisu
                        if (!RecalculateMaterialCost(ExecutDataTable.Rows[Index]))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (!CreateMaterialEntries(ExecutDataTable.Rows[Index],
                                MaterialDataTable.Select("[OA_TransactionsID]=" + MyDORVOTRO_Tools.GetIntValue(ExecutDataTable.Rows[Index]["OA_TransactionsID"].ToString())
                                                 + " AND [Quantity]>0", "[SequenceNumber]")
                                , WorkInProcessOA_AccountsID, ExecutionDocumentNumber))
                        {
                            return false;
                        }
                    }

            return true;
        }

        /// <summary>
        /// Reloads the transaction and reads its existing entries. Non-main rows before the second
        /// main entry are costed: rows with a credit quantity by material item, and rows with only
        /// a credit amount by their account. Debit rows for the produced item then register the
        /// product and add their stock quantity. The transaction is saved at the end.
        /// </summary>
        private bool RecalculateMaterialCost(DataRow ExecutRow)
        {
            double MaterialCost = 0;
            if (!BOTransaction.Get(MyDORVOTRO_Tools.GetIntValue(ExecutRow["OA_TransactionsID"].ToString()), ActiveDatabase))
                return false;

            for (int i = 0; i < BOTransaction.EntriesListView.Rows.Count; i++)
            {
                if (!MyDORVOTRO_Tools.GetBooleanValue(BOTransaction.EntriesListView.Rows[i]["Main entry"].ToString()))
                {
                    if (MyDORVOTRO_Tools.GetDoubleValue(BOTransaction.EntriesListView.Rows[i]["Credit quantity"].ToString(),8) > 0)
                    {
                        // The self-assignment raises the column-change events on that entry row
                        // again before its "Credit equivalent" is read.
                        BOTransaction.EntriesListView.Rows[i]["Credit quantity"] = BOTransaction.EntriesListView.Rows[i]["Credit quantity"];

                        MaterialCost = MyDORVOTRO_Tools.GetDoubleValue(BOTransaction.EntriesListView.Rows[i]["Credit equivalent"].ToString(), 8);
                       AccumulateProductCost(
                          ExecutRow
                          , MyDORVOTRO_Tools.GetIntValue(BOTransaction.EntriesListView.Rows[i]["OA_ItemsID"].ToString())
                          , MaterialCost); 
                    }
                    else
                    {
                        if (MyDORVOTRO_Tools.GetDoubleValue(BOTransaction.EntriesListView.Rows[i]["Credit equivalent"].ToString(), 8) > 0)
                        {
                            MaterialCost = MyDORVOTRO_Tools.GetDoubleValue(BOTransaction.EntriesListView.Rows[i]["Credit equivalent"].ToString(), 8);
                            AccumulateProductCost(
                              ExecutRow
                              , 0
                              , MaterialCost
                              , MyDORVOTRO_Tools.GetIntValue(BOTransaction.EntriesListView.Rows[i]["OA_AccountsID"].ToString())); 
                               
                        }
                    }
                }
                else
                {
                    // Row 0 is a main entry, so the loop stops at the first main entry after it,
                    // for example at the product block.
                    if (i != 0)
                        break;
                }
            }

            //Jeżeli ilość wytworzonego produktu nie jest 0
            if (MyDORVOTRO_Tools.GetDoubleValue(ExecutRow["Quantity"].ToString(),8) != 0)
            {
                for (int i = 0; i < BOTransaction.EntriesListView.Rows.Count; i++)
                {
                    if (MyDORVOTRO_Tools.GetDoubleValue(BOTransaction.EntriesListView.Rows[i]["Debit quantity"].ToString(),8) > 0
                        && MyDORVOTRO_Tools.GetIntValue(BOTransaction.EntriesListView.Rows[i]["OA_ItemsID"].ToString()) == MyDORVOTRO_Tools.GetIntValue(ExecutRow["OA_ItemsID"].ToString()))
                    {
                        // Called with cost 0 only to make sure the product and its driver's
                        // material exist in the cost tables.
                        AccumulateProductCost(
                            ExecutRow
                            , 0
                            , 0
                            , 0
                            , MyDORVOTRO_Tools.GetIntValue(ExecutRow["OA_ItemsID"].ToString()));

                        AccumulateProductQuantity(MyDORVOTRO_Tools.GetIntValue(ExecutRow["OA_ItemsID"].ToString())
                                                    , MyDORVOTRO_Tools.GetDoubleValue(BOTransaction.EntriesListView.Rows[i]["Debit stock"].ToString(), 8));

                    }
                }
            }


            if(!BOTransaction.Update(true,true))
                return false;

            return true;

        }

        /// <summary>
        /// Builds entries for a transaction that has none. A main entry on the work-in-process
        /// account starts each run of one cost centre; for example, cost centres 3, 3, 5 get main
        /// entries before the first and third materials. Stock materials credit the item's account
        /// by quantity, while services credit their account by amount. The product is then debited
        /// by quantity on its item account, and the transaction is saved when anything was added.
        /// </summary>
        private bool CreateMaterialEntries(DataRow ExecutRow, DataRow[] Maretials, int WorkInProcessOA_AccountsID
            , int ExecutionDocumentNumber)
        {
            if (!CheckProductInfo(ExecutRow))
                return false;

                    if (Maretials.Length > 0)
                    {
                        BOTransaction.TransactionDate =MyDORVOTRO_Tools.GetDateTimeValue((DateTime)ExecutRow["TransactionDate"], true);
                        BOTransaction.TransactionDocumentNumber = ExecutionDocumentNumber.ToString();
                        int OA_CostCentreID = -1;
                        for (int i = 0; i < Maretials.Length; i++)
                        {
                            if(!CheckMaterialInfo(Maretials[i]))
                                return false;

                            DataRow NewEntriesListViewRow;
                            if (OA_CostCentreID != MyDORVOTRO_Tools.GetIntValue(Maretials[i]["OA_CostCentreID"].ToString()))
                            {
                                //Nowy wpis do wytworzenia
                                NewEntriesListViewRow = BOTransaction.EntriesListView.NewRow();
                                NewEntriesListViewRow["OA_AccountsID"] = WorkInProcessOA_AccountsID;
                                NewEntriesListViewRow["OA_CostCentreID"] = Maretials[i]["OA_CostCentreID"];
                                NewEntriesListViewRow["Main entry"] = true;
                                BOTransaction.EntriesListView.Rows.Add(NewEntriesListViewRow);
                                OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(Maretials[i]["OA_CostCentreID"].ToString());
                            }

                             // For stock items the account is resolved under the material's
                             // account for that item; 0 means none was found, which is logged with
                             // the entry's details.
                             if (MyDORVOTRO_Tools.GetIntValue(Maretials[i]["ItemType"].ToString()) != (int)ItemTypeENUM.Service)
                             {
                                 int OA_AccountsIDAssigendToItem = MyAccount.GetItemAccountByParent(
                                     Maretials[i]["Account"].ToString()
                                     , MyDORVOTRO_Tools.GetIntValue(Maretials[i]["OA_ItemsID"].ToString())
                                     ,ActiveDatabase,false,false);

                                 if (OA_AccountsIDAssigendToItem == 0)
                                 {
                                     ActiveDatabase.ErrorAdd(51184, "", ComposeError(0, MyDORVOTRO_Tools.GetIntValue(Maretials[i]["OA_ManagerialEntriesID"].ToString()))
                                                              , "", ErrorTypeENUM.ErrorType_Error
                                                              , Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                    this.GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                                     return false;
                                 }

                                 //Wpis materiału - Material Innerprime Cost
                                 NewEntriesListViewRow = BOTransaction.EntriesListView.NewRow();
                                 NewEntriesListViewRow["OA_AccountsID"] = OA_AccountsIDAssigendToItem;
                                 NewEntriesListViewRow["OA_CostCentreID"] = Maretials[i]["OA_CostCentreID"];
                                 NewEntriesListViewRow["OA_StockUnitsID"] = Maretials[i]["OA_StockUnitsID"];
                                 BOTransaction.EntriesListView.Rows.Add(NewEntriesListViewRow);

                                 // Credit quantity is set after the row is added, so it is written
                                 // on a row already attached to the entry table.
                                 BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Credit quantity"] = Maretials[i]["Quantity"];
                             }


                             // A service material posts its quantity as a credit amount on the
                             // account found by its code.
                             if (MyDORVOTRO_Tools.GetIntValue(Maretials[i]["ItemType"].ToString()) == (int)ItemTypeENUM.Service)
                             {
                                 if (!MyAccount.Get(Maretials[i]["Account"].ToString(),ActiveDatabase))
                                 {
                                     ActiveDatabase.ErrorAdd(51184, "", ComposeError(0, MyDORVOTRO_Tools.GetIntValue(Maretials[i]["OA_ManagerialEntriesID"].ToString()))
                                                              , "", ErrorTypeENUM.ErrorType_Error
                                                              , Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                    this.GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                                     return false;
                                 }

                                 NewEntriesListViewRow = BOTransaction.EntriesListView.NewRow();
                                 NewEntriesListViewRow["OA_AccountsID"] = MyAccount.ID;
                                 NewEntriesListViewRow["OA_CostCentreID"] = Maretials[i]["OA_CostCentreID"];
                                 BOTransaction.EntriesListView.Rows.Add(NewEntriesListViewRow);

                                 BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Credit amount"] = Maretials[i]["Quantity"];
                             }

                            // Cost is read back from "Credit equivalent" on the row just added and
                            // accumulated for the produced item.
                            AccumulateProductCost(
                                 ExecutRow
                                 , MyDORVOTRO_Tools.GetIntValue(Maretials[i]["OA_ItemsID"].ToString())
                                 , MyDORVOTRO_Tools.GetDoubleValue(BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Credit equivalent"].ToString(), 8));

                        }
                    }

                    //Jeżeli ilość niewytworzonego produktu nie jest 0
                    if (MyDORVOTRO_Tools.GetDoubleValue(ExecutRow["Quantity"].ToString(),8) != 0)
                    {
                        // znajduje produkt
                        int OA_AccountsIDAssigendToItem = MyAccount.GetItemAccountByParent(ExecutRow["Account"].ToString(),
                                MyDORVOTRO_Tools.GetIntValue(ExecutRow["OA_ItemsID"].ToString())
                                ,ActiveDatabase,true,false);
                        if (OA_AccountsIDAssigendToItem == 0)
                        {
                            ActiveDatabase.ErrorAdd(51184, "", ComposeError(MyDORVOTRO_Tools.GetIntValue(ExecutRow["OA_TransactionsID"].ToString()))
                                                      , "", ErrorTypeENUM.ErrorType_Error
                                                      , Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                         this.GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                            return false;
                        }

                        //Wpis zapasu - produkt
                        BOTransaction.TransactionDate = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)ExecutRow["TransactionDate"], true);
                        BOTransaction.TransactionDocumentNumber = ExecutionDocumentNumber.ToString();

                        // The product block opens with its own main entry on the work-in-process
                        // account, followed by the debit on the product's item account.
                        DataRow NewEntriesListViewRow = BOTransaction.EntriesListView.NewRow();
                        NewEntriesListViewRow["OA_AccountsID"] = WorkInProcessOA_AccountsID;
                        NewEntriesListViewRow["OA_CostCentreID"] = ExecutRow["OA_CostCentreID"];
                        NewEntriesListViewRow["Main entry"] = true;
                        BOTransaction.EntriesListView.Rows.Add(NewEntriesListViewRow);

                        NewEntriesListViewRow = BOTransaction.EntriesListView.NewRow();
                        NewEntriesListViewRow["OA_AccountsID"] = OA_AccountsIDAssigendToItem;
                        NewEntriesListViewRow["OA_CostCentreID"] = ExecutRow["OA_CostCentreID"];
                        NewEntriesListViewRow["OA_StockUnitsID"] = ExecutRow["OA_StockUnitsID"];
                        NewEntriesListViewRow["Debit quantity"] = ExecutRow["Quantity"];

                        BOTransaction.EntriesListView.Rows.Add(NewEntriesListViewRow);

                        // The quantity in register units is read back from "Debit stock" on the
                        // row just added.
                        AccumulateProductQuantity(MyDORVOTRO_Tools.GetIntValue(ExecutRow["OA_ItemsID"].ToString()),
                                                    MyDORVOTRO_Tools.GetDoubleValue(BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Debit stock"].ToString(), 8));
                    }

                    if ((Maretials.Length > 0) || ( MyDORVOTRO_Tools.GetDoubleValue(ExecutRow["Quantity"].ToString(),8) != 0))
                    {
                        if (!BOTransaction.Update(true,true))
                            return false;
                    }

            return true;
        }

        /// <summary>
        /// Adds to the product's total register quantity, creating the row on first sight. For
        /// example, 12 and then 8 give 20.
        /// </summary>
        private void AccumulateProductQuantity(int ProductOA_ItemsID, double ProductQuantity)
        {

            int FoundRow = MyDORVOTRO_Tools.FindInDataTable(ProductCostDt, "OA_ItemsID", ProductOA_ItemsID.ToString());

            if (FoundRow==-1)
            {
                DataRow NewRow = ProductCostDt.NewRow();
                NewRow["OA_ItemsID"] = ProductOA_ItemsID;
                NewRow["Total quantity in register unit"] = ProductQuantity;

                ProductCostDt.Rows.Add(NewRow);
            }
            else
            {
                ProductCostDt.Rows[FoundRow]["Total quantity in register unit"]= Math.Round( MyDORVOTRO_Tools.GetDoubleValue(ProductCostDt.Rows[FoundRow]["Total quantity in register unit"].ToString(), 8) + ProductQuantity,8);
            }
        
        }

        /// <summary>
        /// The product needs an item and an account before any entry is built; each gap logs its
        /// own error with the transaction's details.
        /// </summary>
        private bool CheckProductInfo(DataRow ExecutRow)
        {
            if (MyDORVOTRO_Tools.GetIntValue(ExecutRow["OA_ItemsID"].ToString()) == 0)
            {
                ActiveDatabase.ErrorAdd(51183, "", ComposeError(MyDORVOTRO_Tools.GetIntValue(ExecutRow["OA_TransactionsID"].ToString()))
                        , "", ErrorTypeENUM.ErrorType_Error
                        , Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                        this.GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                return false;
            }

            if (MyDORVOTRO_Tools.GetStringValue(ExecutRow["Account"].ToString()) == "")
            {
                ActiveDatabase.ErrorAdd(51163, "", ComposeError(MyDORVOTRO_Tools.GetIntValue(ExecutRow["OA_TransactionsID"].ToString()))
                        , "", ErrorTypeENUM.ErrorType_Error
                        , Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                        this.GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                return false;
            }

            return true;
        
        }

        /// <summary>
        /// Services skip both checks; stock materials need an item id and an account.
        /// </summary>
        private bool CheckMaterialInfo(DataRow Maretials)
        {
            if (MyDORVOTRO_Tools.GetIntValue(Maretials["ItemType"].ToString()) != (int)ItemTypeENUM.Service)
            {
                if (MyDORVOTRO_Tools.GetIntValue(Maretials["OA_ItemsID"].ToString()) == 0)
                {
                    ActiveDatabase.ErrorAdd(51187, "", ComposeError(0, MyDORVOTRO_Tools.GetIntValue(Maretials["OA_ManagerialEntriesID"].ToString()))
                        , "", ErrorTypeENUM.ErrorType_Error
                        , Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                        this.GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                    return false;
                }

                if (MyDORVOTRO_Tools.GetStringValue(Maretials["Account"].ToString()) == "")
                {
                    ActiveDatabase.ErrorAdd(51163, "", ComposeError(0, MyDORVOTRO_Tools.GetIntValue(Maretials["OA_ManagerialEntriesID"].ToString()))
                        , "", ErrorTypeENUM.ErrorType_Error
                        , Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                        this.GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                    return false;
                }
            }

            return true;
        
        }

        /// <summary>
        /// Builds a readable location for error texts from a transaction id or a material-entry id,
        /// with labels wrapped in &lt;T&gt; like the other messages here. Both ids at 0 give an
        /// empty string. A nonzero id reads Rows[0], so the row is expected to exist.
        /// </summary>
        private string ComposeError(int OA_TransactionsID=0, int OA_ManagerialEntriesID=0)
        {
            DataTable ProductDataTable = new DataTable();
            if (OA_TransactionsID != 0)
            {
                MyDORVOTRO_Tools.FillDataTableFromDatabase
                    ("SELECT [O].[NumericDocumentNumber],[T].[TransactionDate],[I].[Code],[I].[Name] "+
                    " FROM [OA_Items] AS [I] RIGHT JOIN"+
                    "("+
                    "[OA_ManufacturingExecutionOrder] AS [O] RIGHT JOIN [OA_Transactions] AS [T] "+
                   " ON [O].[OA_ManufacturingExecutionOrderID] = [T].[OA_ManufacturingExecutionOrderID]" +
                   ")" +
                   " ON [I].[OA_ItemsID] = [T].[OA_ItemsID] WHERE [T].[OA_TransactionsID]=" + OA_TransactionsID.ToString()
                                        , ProductDataTable,
                                        ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

                return "<T>Execution order document number</T> [" + ProductDataTable.Rows[0]["NumericDocumentNumber"].ToString()
                        + "]\n<T>Date</T> [" + ProductDataTable.Rows[0]["TransactionDate"].ToString() + "]\n<T>Item</T> ["
                        + ProductDataTable.Rows[0]["Code"].ToString() + " - " +
                            ProductDataTable.Rows[0]["Name"].ToString() + "]";
            }

            if (OA_ManagerialEntriesID != 0)
            {
                MyDORVOTRO_Tools.FillDataTableFromDatabase
                ("SELECT [O].[NumericDocumentNumber],[T].[TransactionDate],[E].[SequenceNumber],[I].[Code],[I].[Name] " +
                    " FROM [OA_Items] AS [I] RIGHT JOIN" +
                    "(" +
                    "[OA_ManufacturingExecutionOrder] AS [O] RIGHT JOIN" +
                    "([OA_Transactions] AS [T] RIGHT JOIN [OA_ManagerialEntries] AS [E] " +
                   " ON [T].[OA_TransactionsID] = [E].[OA_TransactionsID])" +
                   " ON [O].[OA_ManufacturingExecutionOrderID] = [T].[OA_ManufacturingExecutionOrderID]" +
                   ")" +
                   " ON [I].[OA_ItemsID] = [E].[OA_ItemsID] WHERE [E].[OA_ManagerialEntriesID]=" + OA_ManagerialEntriesID.ToString()
                                        , ProductDataTable,
                                        ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

                return "<T>Execution order document number</T> [" + ProductDataTable.Rows[0]["NumericDocumentNumber"].ToString()
                        + "]\n<T>Date</T> [" + ProductDataTable.Rows[0]["TransactionDate"].ToString() + "]\n<T>OA_ManagerialEntriesID</T> ["
                        + OA_ManagerialEntriesID.ToString()
                        + "]\n<T>Item</T> ["
                        + ProductDataTable.Rows[0]["Code"].ToString() + " - " +
                            ProductDataTable.Rows[0]["Name"].ToString() + "]";
            }

            return "";
        }

        /// <summary>
        /// Driver lookup priority is product id, then expense account, then material item. When
        /// drivers match, the cost goes to the first driver's material row, and the product row is
        /// only ensured with 0 added. Without drivers, the cost becomes the product's direct cost.
        /// For example, material 8 costing 40 with a driver adds 40 to material 8; without one it
        /// adds 40 to the product's direct cost.
        /// </summary>
        private void AccumulateProductCost(DataRow ExecutRow,int MaterialOA_ItemsID,double MaterialCost
                                                                          , int OA_AccountsIDExpence = 0, int ProductOA_ItemsID = 0)
        {
            int MaterialCostDtOA_ItemsID = 0;
            DataRow[] Drivers;

            if (ProductOA_ItemsID != 0)
            {
                Drivers = CostDrivertDt.Select("[OA_ItemsIDProduct]=" + ProductOA_ItemsID.ToString());
            }
            else if (OA_AccountsIDExpence != 0)
                {
                    Drivers = CostDrivertDt.Select("[OA_AccountsIDMaterial]=" + OA_AccountsIDExpence.ToString());
                }
                else
                {
                    Drivers = CostDrivertDt.Select("[OA_ItemsIDMaterial]=" + MaterialOA_ItemsID.ToString());
                }

                if (Drivers.Length != 0)
                {
                    MaterialCostDtOA_ItemsID = MyDORVOTRO_Tools.GetIntValue(Drivers[0]["OA_ItemsIDMaterial"].ToString());
                SaveMaterialCost(MaterialCostDtOA_ItemsID, Drivers[0]["Material code"].ToString(), Drivers[0]["Material name"].ToString(), MaterialCost);
                    SaveProductCost(MyDORVOTRO_Tools.GetIntValue(ExecutRow["OA_ItemsID"].ToString())
                            , MyDORVOTRO_Tools.GetStringValue(ExecutRow["Item code"].ToString())
                            , MyDORVOTRO_Tools.GetStringValue(ExecutRow["Item name"].ToString())
                            , 0
                            , MaterialCost);

                }
                else
                {
                    //Bo bez sterownika jest to produkt
                    SaveProductCost(MyDORVOTRO_Tools.GetIntValue(ExecutRow["OA_ItemsID"].ToString())
                            , MyDORVOTRO_Tools.GetStringValue(ExecutRow["Item code"].ToString())
                            , MyDORVOTRO_Tools.GetStringValue(ExecutRow["Item name"].ToString())
                            , MaterialCost,0);
                }
        }

        /// <summary>
        /// Accumulates cost per material item, rounded to 8 places; code and name are stored only
        /// when the row is first created.
        /// </summary>
        private void SaveMaterialCost(int iMaterialOA_ItemsID, string MaterialCode, string MaterialName, double MaterialCost)
        {
            int FoundRow = MyDORVOTRO_Tools.FindInDataTable(MaterialCostDt, "OA_ItemsID", iMaterialOA_ItemsID.ToString());

            if (FoundRow == -1)
            {

                DataRow NewRow = MaterialCostDt.NewRow();
                NewRow["OA_ItemsID"] = iMaterialOA_ItemsID;
                NewRow["Total prime cost"] = MaterialCost;
                NewRow["Code"] = MaterialCode;
                NewRow["Name"] = MaterialName;
                MaterialCostDt.Rows.Add(NewRow);
            }
            else
            {
                MaterialCostDt.Rows[FoundRow]["Total prime cost"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(MaterialCostDt.Rows[FoundRow]["Total prime cost"].ToString(),8)+MaterialCost,8);
            }
        }

        /// <summary>
        /// Accumulates the direct cost per product, rounded to 8 places; code and name are set only
        /// when the row is first created.
        /// </summary>
        private void SaveProductCost(int ProductOA_ItemsID, string ProductCode, string ProductName,double DirectProductCost
                                    ,double IndirectProductCost)
        {
            int FoundRow = MyDORVOTRO_Tools.FindInDataTable(ProductCostDt, "OA_ItemsID", ProductOA_ItemsID.ToString());

            if (FoundRow == -1)
            {
                DataRow NewRow = ProductCostDt.NewRow();
                NewRow["OA_ItemsID"] = ProductOA_ItemsID;
                NewRow["Code"] = ProductCode;
                NewRow["Name"] = ProductName;
                NewRow["Direct prime cost"] = DirectProductCost;
                ProductCostDt.Rows.Add(NewRow);
            }
            else
            {
                ProductCostDt.Rows[FoundRow]["Direct prime cost"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(ProductCostDt.Rows[FoundRow]["Direct prime cost"].ToString(),8) + DirectProductCost,8);
            }
        }

        private void CalculateTotals(ref double ToTalCost, ref double ToTalQuantity, ref double LeaveCost, ref DataRow[] Products)
        {
            ToTalCost = 0;
            ToTalQuantity = 0;

            foreach (DataRow ProductRow in ProductCostDt.Rows)
            {
                ToTalCost = ToTalCost + MyDORVOTRO_Tools.GetDoubleValue(ProductRow["PrimeCost"].ToString(), 8);

            }

            for (int i = 0; i < Products.Length; i++)
                {
                    ToTalQuantity = ToTalQuantity + MyDORVOTRO_Tools.GetDoubleValue(Products[i]["Quantity"].ToString(), 8);
                }
                LeaveCost = ToTalCost;
        }

        /// <summary>
        /// Reads the stored HasEntries flag for _ID on every call, one query each time. When it is
        /// set, an error with the record's details is logged before true is returned. Setters,
        /// table handlers and Delete use the result to refuse changes.
        /// </summary>
        public bool ExecutionAlreadyDone()
        {
            bool HasEntries = MyDORVOTRO_Tools.GetBooleanValue(MyDORVOTRO_Tools.GetValue("[HasEntries]", "[OA_Transactions]", "WHERE [OA_TransactionsID]=" + _ID
                                            , ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));

            if (HasEntries)
            {
                ActiveDatabase.ErrorAdd(51186, "", "<T>Delete the execution to make changes.</T>\n" + ComposeError( _ID)
                                                          , "", ErrorTypeENUM.ErrorType_Error
                                                          , Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                    this.GetType().Name, "GetProperties", "DORVOTRO_Accounting");
            }
            return HasEntries;
        }

        /// <summary>
        /// Runs a cost calculation for order 0 only if the table has never been built. The read
        /// then filters on order 0, the account check passes for 0, and the loops find no rows,
        /// which leaves the table with its columns.
        /// </summary>
        public DataTable GetDataTableMaterialCosts(DataBase pActiveDataBase)
        {
            if (MaterialCostDt.Columns.Count == 0)
            {
                CreateTransaction( 0 ,pActiveDataBase);
            }
            return MaterialCostDt;
        }

        /// <summary>
        /// Same lazy build as GetDataTableMaterialCosts; the driver table gets its columns from the
        /// read inside CreateTransaction.
        /// </summary>
        public DataTable GetDataTableCostDriver(DataBase pActiveDataBase)
        {
            if (CostDrivertDt.Columns.Count == 0)
            {
                CreateTransaction(0,pActiveDataBase);
            }
            return CostDrivertDt;
        }

        /// <summary>
        /// Same lazy build for the product cost table.
        /// </summary>
        public DataTable GetDataTableProductCosts(DataBase pActiveDataBase)
        {
            if (ProductCostDt.Columns.Count == 0)
            {
                CreateTransaction(0,pActiveDataBase);
            }
            return ProductCostDt;
        }
    }
}
