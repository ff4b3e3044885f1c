/*
 * Loads, edits, validates and stores one fixed-asset record of the items table, and lists such
 * records through a view filtered to the fixed-asset item type. A caller first binds a DataBase
 * through Get, GetByID, GetByCode, GetByInventoryNumber, AddNew, Duplicate or Delete. These fill
 * the fields from the view row and keep the editable base-table row in DataTable_. Update copies
 * the fields back into that row, checks permission and rules, and saves it in a transaction along
 * with account close flags and stock-unit changes on entries. Lookup-backed setters resolve names
 * and IDs with one query each, logging errors on the DataBase instead of throwing.
 */
using System;
using GalmeBex;
using System.Data;
using System.Reflection;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace OA_BusinessObject
{
    /// <summary>
    /// Exposed to COM, so external clients work through the public fields and properties directly.
    /// Many setters query the database, so a DataBase must already be bound by one of the loading
    /// methods before any lookup-backed setter runs. Assignment order matters too, because each
    /// setter overwrites its paired name or ID.
    /// </summary>
    [ComVisibleAttribute(true)]
    public class FixedAssets
    {
        /// <summary>
        /// Shared helper that runs every query and save in this class. Its ErrorNumber,
        /// ErrorDescription and ErrorCommand are read right after a failed call and describe only
        /// the most recent operation.
        /// </summary>
        private GalmeBex.DORVOTRO_Tools MyDORVOTRO_Tools = new GalmeBex.DORVOTRO_Tools();
        /// <summary>
        /// Holds the editable base-table row of the current record. SetProperties writes into
        /// Rows[0] and Update saves it, so GetProperties or PrepareNewProperties must fill it
        /// first.
        /// </summary>
        private DataTable DataTable_ = new DataTable();                                 
        /// <summary>
        /// Read-only view row that GetProperties copies into the fields. It carries display columns
        /// such as group, account and cost centre names alongside their IDs. It is public, so
        /// callers can read it after a load.
        /// </summary>
        public DataTable DataView = new DataTable();                                    
        /// <summary>
        /// Result of the parameters query. GetProperties reads its first row only when the action
        /// is Addnew, to take the default cost centre.
        /// </summary>
        private DataTable DataCostCentre_ = new DataTable();
        private DataTable DataTableForCheckProps = new DataTable();
        /// <summary>
        /// Reading and writing are split. Lists, field loading and permission checks go through the
        /// view, while saves and deletes target the base table keyed by IDFieldName. These names
        /// are public, so changing one redirects every query this instance builds.
        /// </summary>
        public System.String ViewName = "ViewOA_FixedAssets";                         
        public System.String TableName = "OA_Items";                                    
        public System.String IDFieldName = "OA_ItemsID";                                
        Tools MyTools = new Tools();

        #region "Fields"
        /// <summary>
        /// Supplies connections, transactions, permissions and the error log for all work. Each
        /// public entry method sets it, and every lookup-backed property setter dereferences it.
        /// </summary>
        private DataBase ActiveDatabase;
        public GalmeBex.ActionTypeENUM UpdateAction;
        /// <summary>
        /// Key of the current record. It is 0 after AddNew or Duplicate, and Update overwrites it
        /// with the key read back from the saved row.
        /// </summary>
        private Int32 _ID;
        /// <summary>
        /// Each private name field below pairs with an ID field. The public properties keep a pair
        /// consistent by looking one up from the other, while GetProperties and
        /// ClearPublicVariables write both directly with no lookup.
        /// </summary>
        private Int32 _OA_StockUnitsID;
        private System.String _Unit;
        private System.String _ItemGroup;
        private Int32 _OA_ItemGroupID;
        private System.String _Manufacturers;
        private Int32 _OA_ManufacturersID;
        private System.String _BalanceCostParentAccount;
        private Int32 _BalanceCostParentAccountOA_AccountsID;
        private System.String _Department;
        private Int32 _OA_EmployeeDepartmentID;        
        private System.String _ResponsiblePerson;
        private System.String _ResponsiblePersonIdentityNumber;
        private Int32 _OA_DebitorCreditorID;        
        private System.String _WearAccrueParentAccount;
        private Int32 _TotalWearOA_AccounstID;        
        private System.String _CostCentre;
        private Int32 _OA_CostCentreID;        
        private System.String _Currencies;
        private Int32 _OA_CurrenciesID;
        private System.String _Code;
        /// <summary>
        /// Removes every Environment.NewLine sequence, so "A1" followed by NewLine and "7" becomes
        /// "A17". Line-break characters that do not form the full sequence remain. A null value
        /// throws on Replace, so clear the code with an empty string.
        /// </summary>
        public System.String Code
        {
            get { return _Code; }
            set { _Code = value.Replace(Environment.NewLine, ""); }
        }        
        public System.String Name;
        private ItemTypeENUM _ItemType;
        public DepreciationAccrueMethodENUM DepreciationAccrueMethod;
        private System.String _InventoryNumber;
        /// <summary>
        /// Same newline stripping as Code. CheckProperties compares the trimmed value with other
        /// items, so added leading or trailing spaces do not make an inventory number distinct.
        /// </summary>
        public System.String InventoryNumber
        {
            get { return _InventoryNumber; }
            set { _InventoryNumber = value.Replace(Environment.NewLine, ""); }
        }        
        public System.DateTime ProductionDate;
        /// <summary>
        /// Each date has a companion null flag. When the flag is true, SetProperties writes DBNull
        /// and ignores the date, so clearing a date means setting its flag, not assigning a default
        /// DateTime.
        /// </summary>
        public System.Boolean IsProductionDateNULL;
        public System.DateTime DateOfExpiration;
        public System.Boolean IsDateOfExpirationNull;        
        public System.DateTime IncomeDate;
        public System.Boolean IsIncomeDateNULL;
        public System.DateTime DateFunctioningBegan;
        public System.Boolean IsDateFunctioningBeganNULL;
        public System.DateTime CloseDate;
        public System.Boolean IsCloseDateNULL;        
        /// <summary>
        /// These numeric fields are loaded from the view and written back by SetProperties. They
        /// are also the variables that Calculate substitutes into formula strings.
        /// </summary>
        public System.Double BalanceCost;
        public System.Double Quantity;
        public System.Double LiquidationValue;
        public System.Double ServiceLife;
        public System.Double ProductionQuantityServiceLife;
        public System.Double ProductionQuantityChargingPeriod;
        public System.Double RemainedMonthsQuantityServiceLife;
        public System.Double YearDepreciationCoefficient;
        public System.Double ChargingMonthsQuantity;
        public System.Double DepreciationCost;
        public System.Double DepreciationAccrueAmount;        
        public System.Double TotalWear;        
        public System.Double BalanceCostRevaluationAmount;
        public System.Double VAT;
        public System.Boolean ClosedByDesintegration;
        public System.Boolean ClosedByIntegration;
        public VATTypeItemENUM VATType;
        public System.Double TotalWearRevaluationAmount;
        public System.String Comment;        
        public System.String TechnicalDatas;
        public System.String ManufacturerNumber;
        public System.Boolean WrittenOff;                                
        public System.Double TotalWearByPurchaseDocument;         
        public System.DateTime Transmetted;
        public System.Boolean IsTransmettedNULL;
        public System.Double SalePrice;
        public System.Boolean NotValuable;
        #endregion

        #region "List"
        /// <summary>
        /// Wraps ListFillData and returns the table it produced. A read failure does not show in
        /// the result, so the caller may get an empty table and must consult the DataBase error
        /// log.
        /// </summary>
        public DataTable GetDataTable(DataBase pActiveDataBase, Int32 SELECT_TOP_RecordsCount = 0, String Filter_String = "", String SORT_String = "")
        {
            DataTable list = new DataTable();
            ListFillData(pActiveDataBase, ref list, SELECT_TOP_RecordsCount, Filter_String, SORT_String);
            return list;
        }
        #region "ListFillData"
        /// <summary>
        /// Kept apart from MySaveDataToDatabase so listing does not disturb a record already loaded
        /// for editing. The adapters are passed by ref to the read call and live on the instance
        /// between refreshes.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private DataTable[] WorkingDataTableForList;
        SqlDataAdapter DBSqlDataAdapter;
        SqlCeDataAdapter DBCeSqlCeDataAdapter;
        /// <summary>
        /// Builds the one-entry read description for the view and hands off to ListRefresh.
        /// ListRefresh replaces the WHERE_String set here, so the filter reaches the query only
        /// through ListRefresh. A SELECT_TOP count of 0 is passed through unchanged.
        /// </summary>
        public Boolean ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, Int32 SELECT_TOP_RecordsCount = 0, String Filter_String = "", String SORT_String = "")
        {
            ActiveDatabase = pActiveDataBase;
            MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableForList = new DataTable[1];
            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
            return ListRefresh(ref ListDataTable, Filter_String, SORT_String);
        }
        /// <summary>
        /// Must follow ListFillData on the same instance, since it reuses the struct array and
        /// ActiveDatabase that method set. Call it again with a new filter or sort to reload the
        /// same list.
        /// </summary>
        public Boolean ListRefresh(ref DataTable ListDataTable, String Filter_String, String SORT_String)
        {
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;

            // Without read rights the condition becomes "1=2", which matches no row. The caller
            // still gets a table with the view's columns and no data.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }
            else
            {
                // The type condition is always added, joined with AND only when a caller filter is
                // present. "[Name] LIKE 'P%'" becomes "[Name] LIKE 'P%' AND  [Item type]= n",
                // where n is the integer of FixedAsset; an empty filter gives the type condition
                // alone. GetViewPermission then adds the user's view restrictions. A null filter
                // throws on Trim.
                if (Filter_String.Trim() != "")
                {
                    Filter_String += " AND ";
                }
                Filter_String += " [Item type]= "+((int)ItemTypeENUM.FixedAsset).ToString();
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String);
            }
            // On a failed read the error is logged, and the view is read again with "1=2" and no
            // ordering, so the list still gets an empty table of the right shape. The try keeps a
            // failing assignment from throwing, and false is returned in both cases.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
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
            return true;
        }
        /// <summary>
        /// Passes one record ID to the tools' one-record synchronization for an existing list
        /// table. It uses the DataBase argument rather than the bound one, the ViewName argument as
        /// the source, and the class's IDFieldName as the key column.
        /// </summary>
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, Int32 ID_Values)
        {
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }
        #endregion
        #endregion

        #region "Get"
        /// <summary>
        /// Loads by inventory number. GetProperties keeps InventoryNumber, clears Code and the ID,
        /// then resolves the ID from the base table. A blank number is refused with error 51231
        /// before any query, and a number with no match gives error 51111.
        /// </summary>
        public Boolean GetByInventoryNumber(String pInventoryNumber, DataBase pActiveDataBase)
        {
            InventoryNumber = pInventoryNumber;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, false, true);
        }
        /// <summary>
        /// Same path keyed on Code. A blank code gives error 51137, and quotes in the code are
        /// doubled before it goes into the query, so A'1 is sent as N'A''1'.
        /// </summary>
        public Boolean GetByCode(String pCode, DataBase pActiveDataBase)
        {
            Code = pCode;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, false, false);
        }
        /// <summary>
        /// Get and GetByID behave identically. Both load by numeric key and skip the code and
        /// inventory lookups.
        /// </summary>
        public Boolean Get(Int32 pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, true);
        }
        public Boolean GetByID(Int32 pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, true);
        }
        /// <summary>
        /// Three-slot description shared by GetProperties, PrepareNewProperties, Update and
        /// RealDelete. Slot 0 is the base table; slots 1 and 2 are flagged not for update. Update
        /// and RealDelete save whatever the last load left here, so a load must come first on the
        /// same instance.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[3];
        private DataTable[] WorkingDataTable = new DataTable[3];
        /// <summary>
        /// Central loader. It records the action, resets fields while keeping the lookup key,
        /// checks read permission and resolves the ID if needed. It then reads the base row, view
        /// row and default cost centre in one call and copies view columns into fields. Missing
        /// read permission or no view row returns false without an error entry; other failures log
        /// one.
        /// </summary>
        private Boolean GetProperties(ActionTypeENUM pUpdateAction, Boolean GetInfoByID, bool GetInfoByInventoryNumber = false)
        {
            UpdateAction = pUpdateAction;

            // Must run before the key check below, because it keeps only the key this lookup uses.
            // Loading by ID clears both Code and InventoryNumber; by inventory number it clears
            // Code; by code it clears InventoryNumber. In the last two cases _ID is also reset to
            // 0, so a stale key cannot reach the query.
            ClearPublicVariables(GetInfoByID, GetInfoByInventoryNumber);
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                return false;
            }
            MyDORVOTRO_Tools.SaveDataToDatabasestructClear(MySaveDataToDatabase);
            if (!GetInfoByID)
            {
                if (!GetInfoByInventoryNumber)
                {
                    if (Code.Trim() == "")
                    {
                        ActiveDatabase.ErrorAdd(51137, "", "", MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                        return false;
                    }
                }
                else
                {
                    if (InventoryNumber.Trim() == "")
                    {
                        ActiveDatabase.ErrorAdd(51231, "", "", MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                        return false;
                    }
                }
                // The ID comes from a scalar query on the base table, filtered by Code or
                // InventoryNumber with quotes doubled. A result of 0 is treated as not found and
                // logs error 51111, which names the key that was searched.
                _ID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue(IDFieldName, TableName, (!GetInfoByInventoryNumber? "WHERE [Code]=N'" + Code.Replace("'", "''") + "'": "WHERE [InventoryNumber]=N'" + InventoryNumber.Replace("'", "''") + "'"), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                if (_ID == 0)
                {
                    ActiveDatabase.ErrorAdd(51111, "",  (!GetInfoByInventoryNumber? "<T>Code</T>= [" + Code + "]" : "<T>Inventory number</T>=[" + InventoryNumber + "]"), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                    return false;
                }
            }
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            // Both reads are keyed by the resolved ID, for example "WHERE OA_ItemsID = 58". The
            // base-table slot names the view for permission checks, and the view and parameters
            // slots are flagged TableIsNotForUpdate.
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            MySaveDataToDatabase[0].ViewForPermission = ViewName;
            MySaveDataToDatabase[1].TableName = ViewName;
            MySaveDataToDatabase[1].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[1].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            MySaveDataToDatabase[1].TableIsNotForUpdate = true;
            MySaveDataToDatabase[2].TableName = "OA_Parameters";
            // The RIGHT JOIN keeps the parameters row even when its cost centre ID has no matching
            // cost centre; Name is then null. GetProperties reads Rows[0] of this result only for
            // an Addnew action, and then a parameters row is needed.
            MySaveDataToDatabase[2].SQL_SELECT_String = "SELECT [P].OA_CostCentreID,[C].Name FROM OA_CostCentre AS [C] RIGHT JOIN OA_Parameters AS [P] ON [C].OA_CostCentreID=[P].OA_CostCentreID ";
            MySaveDataToDatabase[2].TableIsNotForUpdate = true;
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            DataTable_ = WorkingDataTable[0];
            DataView = WorkingDataTable[1];
            DataCostCentre_ = WorkingDataTable[2];
            // Returns false without logging when the view has no row for the ID, for instance when
            // the view hides that record.
            if (DataView.Rows.Count == 0)
            {
                return false;
            }
            _ID = MyDORVOTRO_Tools.GetIntValue(DataView.Rows[0][IDFieldName].ToString().Trim());
            Code = DataView.Rows[0]["Code"].ToString();
            Name = DataView.Rows[0]["Name"].ToString().Trim();
            _ItemType = (ItemTypeENUM)MyDORVOTRO_Tools.GetIntValue(DataView.Rows[0]["Item type"].ToString());
            // The stored method is checked as an integer against the enum before the cast, because
            // a cast alone accepts any number. A stored 9 logs error 51065 with the value and the
            // record's code and stops the load. Fields assigned before this point keep their
            // loaded values.
            if (!Enum.IsDefined(typeof(DepreciationAccrueMethodENUM), MyDORVOTRO_Tools.GetIntValue(DataView.Rows[0]["Depreciation accrue method"].ToString())))
            {
                ActiveDatabase.ErrorAdd(51065, "", "<T>Invalid</T> <T>Depreciation accrue method</T> [" + DataView.Rows[0]["Depreciation accrue method"].ToString() + "].\n<T>Available</T> <T>Value</T> [0,1,2,3,4,5,6].\n<T>Code</T>: " + Code, "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            DepreciationAccrueMethod = (DepreciationAccrueMethodENUM)MyDORVOTRO_Tools.GetIntValue(DataView.Rows[0]["Depreciation accrue method"].ToString());
            _ItemGroup = DataView.Rows[0]["Item groups"].ToString().Trim();
            _OA_ItemGroupID = MyDORVOTRO_Tools.GetIntValue(DataView.Rows[0]["OA_ItemGroupID"].ToString().Trim());
            _Manufacturers = DataView.Rows[0]["Manufacturer"].ToString().Trim();
            _OA_ManufacturersID = MyDORVOTRO_Tools.GetIntValue(DataView.Rows[0]["OA_ManufacturersID"].ToString().Trim());
            InventoryNumber = DataView.Rows[0]["Inventory number"].ToString().Trim();
            // A DBNull date converts to an empty string, which sets the null flag and a default
            // DateTime. Otherwise the cell is cast to DateTime, so the view column must hold a
            // date type. The same pattern repeats for the other dates and for Transmetted.
            if (string.IsNullOrEmpty(DataView.Rows[0]["Production date"].ToString()))
            {
                IsProductionDateNULL = true;
                ProductionDate = new DateTime();
            }
            else
            {
                IsProductionDateNULL = false;
                ProductionDate = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)DataView.Rows[0]["Production date"],true);
            }
           
            if (string.IsNullOrEmpty(DataView.Rows[0]["Date of expiration"].ToString()))
            {
                IsDateOfExpirationNull = true;
                DateOfExpiration = new DateTime();
            }
            else
            {
                IsDateOfExpirationNull = false;
                DateOfExpiration = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)DataView.Rows[0]["Date of expiration"], true);
            }

            
            if (string.IsNullOrEmpty(DataView.Rows[0]["Income date"].ToString()))
            {
                IsIncomeDateNULL = true;
                IncomeDate = new DateTime();
            }
            else
            {
                IsIncomeDateNULL = false;
                IncomeDate = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)DataView.Rows[0]["Income date"], true);
            }

            if (string.IsNullOrEmpty(DataView.Rows[0]["Date functioning began"].ToString()))
            {
                IsDateFunctioningBeganNULL = true;
                DateFunctioningBegan = new DateTime();
            }
            else
            {
                IsDateFunctioningBeganNULL = false;
                DateFunctioningBegan = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)DataView.Rows[0]["Date functioning began"],true);
            }

            if (string.IsNullOrEmpty(DataView.Rows[0]["Close date"].ToString()))
            {
                IsCloseDateNULL = true;
                CloseDate = new DateTime();
            }
            else
            {
                IsCloseDateNULL = false;
                CloseDate = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)DataView.Rows[0]["Close date"],true);
            }

            // Numeric columns go through their text form and GetDoubleValue rather than a direct
            // cast, so a DBNull cell reaches the helper as an empty string instead of failing a
            // cast.
            BalanceCost = MyDORVOTRO_Tools.GetDoubleValue(DataView.Rows[0]["Balance cost"].ToString().Trim(), 8);
            Quantity = MyDORVOTRO_Tools.GetDoubleValue(DataView.Rows[0]["Quantity"].ToString().Trim(), 8);
            LiquidationValue = MyDORVOTRO_Tools.GetDoubleValue(DataView.Rows[0]["Liquidation value"].ToString().Trim(), 8);
            ServiceLife = MyDORVOTRO_Tools.GetDoubleValue(DataView.Rows[0]["Service life"].ToString().Trim(), 8);
            ProductionQuantityServiceLife = MyDORVOTRO_Tools.GetDoubleValue(DataView.Rows[0]["Production quantity service life"].ToString().Trim(), 8);
            ProductionQuantityChargingPeriod = MyDORVOTRO_Tools.GetDoubleValue(DataView.Rows[0]["Production quantity charging period"].ToString().Trim(), 8);
            RemainedMonthsQuantityServiceLife = MyDORVOTRO_Tools.GetDoubleValue(DataView.Rows[0]["Remained months quantity service life"].ToString().Trim(), 8);
            YearDepreciationCoefficient = MyDORVOTRO_Tools.GetDoubleValue(DataView.Rows[0]["Year depreciation coefficient"].ToString().Trim(), 8);
            ChargingMonthsQuantity = MyDORVOTRO_Tools.GetDoubleValue(DataView.Rows[0]["Charging months quantity"].ToString().Trim(), 8);
            DepreciationCost = MyDORVOTRO_Tools.GetDoubleValue(DataView.Rows[0]["Depreciation cost"].ToString().Trim(), 8);
            DepreciationAccrueAmount = MyDORVOTRO_Tools.GetDoubleValue(DataView.Rows[0]["Depreciation accrue amount"].ToString().Trim(), 8);
            TotalWearRevaluationAmount = MyDORVOTRO_Tools.GetDoubleValue(DataView.Rows[0]["Total wear revaluation amount"].ToString().Trim(), 8);
            TotalWear = MyDORVOTRO_Tools.GetDoubleValue(DataView.Rows[0]["Total wear"].ToString().Trim(), 8);
            BalanceCostRevaluationAmount = MyDORVOTRO_Tools.GetDoubleValue(DataView.Rows[0]["Balance cost revaluation amount"].ToString().Trim(), 8);
            _BalanceCostParentAccount = DataView.Rows[0]["Balance cost parent account"].ToString().Trim();
            // The view's OA_AccountsID is the balance cost parent account and
            // TotalWearOA_AccountsID is the wear parent account. SetProperties writes both back to
            // the same column names.
            _BalanceCostParentAccountOA_AccountsID = MyDORVOTRO_Tools.GetIntValue(DataView.Rows[0]["OA_AccountsID"].ToString().Trim());
            _WearAccrueParentAccount = DataView.Rows[0]["Wear accrue parent account"].ToString().Trim();
            _TotalWearOA_AccounstID = MyDORVOTRO_Tools.GetIntValue(DataView.Rows[0]["TotalWearOA_AccountsID"].ToString().Trim());
            VAT = MyDORVOTRO_Tools.GetDoubleValue(DataView.Rows[0]["VAT"].ToString().Trim(), 8);
            Comment = DataView.Rows[0]["Comment"].ToString().Trim();
            _Department = DataView.Rows[0]["Department"].ToString().Trim();
            _OA_EmployeeDepartmentID = MyDORVOTRO_Tools.GetIntValue(DataView.Rows[0]["OA_EmployeeDepartmentID"].ToString().Trim());
            _Unit = DataView.Rows[0]["Unit"].ToString().Trim();
            _OA_StockUnitsID = MyDORVOTRO_Tools.GetIntValue(DataView.Rows[0]["OA_StockUnitsID"].ToString().Trim());
            // TechnicalDatas is the only field read from the base-table row instead of the view
            // row, so DataTable_ must also contain a row here.
            TechnicalDatas = DataTable_.Rows[0]["TechnicalDatas"].ToString().Trim();
            ManufacturerNumber = DataView.Rows[0]["Manufacturer number"].ToString().Trim();
            WrittenOff = MyDORVOTRO_Tools.GetBooleanValue(DataView.Rows[0]["Written off"].ToString().Trim());
            TotalWearByPurchaseDocument = MyDORVOTRO_Tools.GetDoubleValue(DataView.Rows[0]["Total wear by purchase document"].ToString().Trim(), 8);
            _ResponsiblePerson = DataView.Rows[0]["Responsible person"].ToString().Trim();
            _OA_DebitorCreditorID = MyDORVOTRO_Tools.GetIntValue(DataView.Rows[0]["OA_DebitorCreditorID"].ToString().Trim());
            // The identity number is not taken from the view. A separate query reads Code from
            // OA_DebitorCreditor by the loaded ID, so a record with no person runs the query with
            // ID 0.
            _ResponsiblePersonIdentityNumber = MyDORVOTRO_Tools.GetValue("Code", "OA_DebitorCreditor", "[OA_DebitorCreditorID]=" + _OA_DebitorCreditorID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            ClosedByDesintegration = MyDORVOTRO_Tools.GetBooleanValue(DataView.Rows[0]["Closed by desintegration"].ToString().Trim());
            ClosedByIntegration = MyDORVOTRO_Tools.GetBooleanValue(DataView.Rows[0]["Closed by integration"].ToString().Trim());
            VATType = (VATTypeItemENUM)MyDORVOTRO_Tools.GetIntValue(DataView.Rows[0]["VAT type"].ToString());
            if (string.IsNullOrEmpty(DataView.Rows[0]["Transmetted"].ToString()))
            {
                IsTransmettedNULL = true;
                Transmetted = new DateTime();
            }
            else
            {
                IsTransmettedNULL = false;
                Transmetted = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)DataView.Rows[0]["Transmetted"], true);
            }
            SalePrice = MyDORVOTRO_Tools.GetDoubleValue(DataView.Rows[0]["Sale price"].ToString().Trim(), 8);
            // Unlike the neighbouring assignments, this one goes through the OA_CurrenciesID
            // property. Its setter also fills _Currencies and logs error 51190 when a non-zero ID
            // has no currency.
            OA_CurrenciesID = MyDORVOTRO_Tools.GetIntValue(DataView.Rows[0]["OA_CurrenciesID"].ToString().Trim());
            // For an Addnew action the cost centre comes from the parameters row as a default. For
            // any other action it is the record's own cost centre from the view.
            if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
            {
                _OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(DataCostCentre_.Rows[0]["OA_CostCentreID"].ToString().Trim());
                _CostCentre = DataCostCentre_.Rows[0]["Name"].ToString().Trim();
            }
            else
            {
                _OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(DataView.Rows[0]["OA_CostCentreID"].ToString().Trim());
                _CostCentre = DataView.Rows[0]["Cost centre"].ToString().Trim();
            }
            NotValuable = MyDORVOTRO_Tools.GetBooleanValue(DataView.Rows[0]["Not valuable"].ToString().Trim());
            return true;
        }
        /// <summary>
        /// Starts an unsaved record: it clears the keys and lets PrepareNewProperties load an empty
        /// base row and propose a code. Nothing is stored until Update runs.
        /// </summary>
        public Boolean AddNew(DataBase pActiveDataBase)
        {
            ActiveDatabase = pActiveDataBase;
            _ID = 0;
            Code = "";            
            InventoryNumber = "";
            return PrepareNewProperties(true);
        }
        /// <summary>
        /// Loads an existing record and turns it into an unsaved copy by zeroing the ID and
        /// switching to Addnew. All field values are kept, including Code and InventoryNumber. For
        /// Addnew, CheckProperties searches every item with the same non-empty inventory number, so
        /// change or clear the copy's InventoryNumber before Update or the source record is
        /// reported.
        /// </summary>
        public Boolean Duplicate(DataBase pActiveDataBase, Int32 pID)
        {
            ActiveDatabase = pActiveDataBase;
            _ID = pID;            
            if (!GetProperties(ActionTypeENUM.ActionType_Update, true, false))
            {
                return false;
            }
            _ID = 0;
            UpdateAction = ActionTypeENUM.ActionType_Addnew;
            return true;
        }
        /// <summary>
        /// Resets every field to its empty default; the two flags decide whether Code,
        /// InventoryNumber and _ID survive, as GetProperties needs. It writes backing fields
        /// directly, so no lookup queries or license checks run. Item type resets to FixedAsset,
        /// VAT type to Standard, and the depreciation method to None.
        /// </summary>
        private void ClearPublicVariables(Boolean GetValueByID = true, bool GetInfoByInventoryNumber = false)
        {
            if (GetValueByID)
            {
                Code = "";
                InventoryNumber = "";
            }
            else
            {
                if (GetInfoByInventoryNumber)
                {
                    Code = "";
                }
                else
                {
                    InventoryNumber = "";
                }
                _ID = 0;                
            }            
            Name = "";
            _ItemType = ItemTypeENUM.FixedAsset;
            DepreciationAccrueMethod = (DepreciationAccrueMethodENUM.None);
            _ItemGroup = "";
            _OA_ItemGroupID = 0;
            _Manufacturers = "";
            _OA_ManufacturersID = 0;
            IsProductionDateNULL = true;
            ProductionDate = new DateTime();
            IsDateOfExpirationNull = true;
            DateOfExpiration = new DateTime();
            IsIncomeDateNULL = true;
            IncomeDate = new DateTime();
            IsDateFunctioningBeganNULL = true;
            DateFunctioningBegan = new DateTime();
            IsCloseDateNULL = true;
            CloseDate = new DateTime();
            IsTransmettedNULL = true;
            Transmetted = new DateTime();
            BalanceCost = 0;
            Quantity = 0;
            LiquidationValue = 0;
            ServiceLife = 0;
            ProductionQuantityServiceLife = 0;
            ProductionQuantityChargingPeriod = 0;
            RemainedMonthsQuantityServiceLife = 0;
            YearDepreciationCoefficient = 0;
            ChargingMonthsQuantity = 0;
            DepreciationCost = 0;
            DepreciationAccrueAmount = 0;
            TotalWearRevaluationAmount = 0;
            TotalWear = 0;
            BalanceCostRevaluationAmount = 0;
            _BalanceCostParentAccount = "";
            _BalanceCostParentAccountOA_AccountsID = 0;
            _WearAccrueParentAccount = "";
            _TotalWearOA_AccounstID = 0;
            VAT = 0;
            Comment = "";
            _Department = "";
            _OA_EmployeeDepartmentID = 0;
            _Unit = "";
            _OA_StockUnitsID = 0;
            TechnicalDatas = "";
            ManufacturerNumber = "";
            WrittenOff = false;        
            TotalWearByPurchaseDocument = 0;             
            _ResponsiblePerson = "";
            _ResponsiblePersonIdentityNumber = "";
            _OA_DebitorCreditorID = 0;            
            SalePrice = 0;
            _OA_CurrenciesID = 0;
            _Currencies = "";                
            _OA_CostCentreID = 0;
            _CostCentre = "";
            NotValuable = false;            
            ClosedByDesintegration = false;
            ClosedByIntegration = false;
            VATType = VATTypeItemENUM.Standard;
        }
        /// <summary>
        /// Sets the action to Addnew, clears all fields, and reads three things: the base table
        /// with key 0, the view row for the current _ID, and the highest existing ID. The MAX query
        /// takes the slot that GetProperties uses for parameters, so no default cost centre is
        /// applied and it stays 0.
        /// </summary>
        private Boolean PrepareNewProperties(Boolean GetByID)
        {                        
           UpdateAction = ActionTypeENUM.ActionType_Addnew;
            ClearPublicVariables(true, false);
            MyDORVOTRO_Tools.SaveDataToDatabasestructClear(MySaveDataToDatabase);
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            // Key 0 is used so the read returns the base table's column layout for the new values,
            // not an existing record's data.
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
            MySaveDataToDatabase[0].ViewForPermission = ViewName;
            MySaveDataToDatabase[1].TableName = ViewName;
            MySaveDataToDatabase[1].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[1].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            MySaveDataToDatabase[1].TableIsNotForUpdate = true;
            MySaveDataToDatabase[2].TableName = TableName;
            MySaveDataToDatabase[2].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[2].SQL_SELECT_String = "SELECT MAX(" + IDFieldName + ") FROM " + TableName;
            MySaveDataToDatabase[2].TableIsNotForUpdate = true;
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(0, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection,  ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            // Proposes the next code as the highest ID plus one: if the largest OA_ItemsID is 57,
            // Code becomes "58". This replaces the empty code set by ClearPublicVariables; with no
            // result row, Code stays empty.
            if (WorkingDataTable[2].Rows.Count > 0)
            {
                Code = (MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[2].Rows[0][0].ToString()) + 1).ToString();
            }
            DataTable_ = WorkingDataTable[0];
            DataView = WorkingDataTable[1];
            return true;
        }
        #endregion

        #region "Update"                        
        /// <summary>
        /// Filled by DB_BeginTransaction and passed back to the rollback and commit calls of the
        /// same operation, so those calls see how the transaction was opened.
        /// </summary>
        private Boolean IsExternalDBTransaction;
        /// <summary>
        /// Set by SetProperties and read by Update within the same save. They carry whether the
        /// stock unit changed and which unit the row held before the edit.
        /// </summary>
        private Int32 OA_StockUnitsIDChanged;
        private int PrevOA_StockUnitsID;
        /// <summary>
        /// Copies all fields into DataTable_.Rows[0]; an empty table logs error 51146 with the
        /// record text. Zero IDs and dates with a set null flag are written as DBNull, so unset
        /// links stay empty rather than pointing at 0. Code and Name are written untrimmed,
        /// InventoryNumber trimmed.
        /// </summary>
        private bool SetProperties()
        {
            if (DataTable_.Rows.Count == 0)
            {
                ActiveDatabase.ErrorAdd(51146, "", RecordVisualizer(), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            
            DataTable_.Rows[0]["Code"] = (System.String)Code;
            DataTable_.Rows[0]["Name"] = (System.String)Name;
            // The row's item type is forced to FixedAsset on every save, whatever _ItemType holds.
            DataTable_.Rows[0]["ItemType"] = (ItemTypeENUM)ItemTypeENUM.FixedAsset;
            // The check uses the enum name. A defined value such as Linear formats as "Linear" and
            // passes. A value cast from an undefined number such as 9 formats as "9", matches no
            // name, and logs error 51065.
            if (!Enum.IsDefined(typeof(DepreciationAccrueMethodENUM), DepreciationAccrueMethod.ToString()))
            {
                ActiveDatabase.ErrorAdd(51065, "", "<T>Invalid</T> <T>Depreciation accrue method</T> [" + DepreciationAccrueMethod.ToString() + "].\n<T>Available</T> <T>Value</T> [0,1,2,3,4,5,6].\n<T>Code</T>: " + Code, "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            DataTable_.Rows[0]["DepreciationAccrueMethod"] = (DepreciationAccrueMethodENUM)DepreciationAccrueMethod;
            if (_OA_ItemGroupID != 0) DataTable_.Rows[0]["OA_ItemGroupID"] = (System.Int32)_OA_ItemGroupID; else DataTable_.Rows[0]["OA_ItemGroupID"] = System.DBNull.Value;
            if (_OA_ManufacturersID != 0) DataTable_.Rows[0]["OA_ManufacturersID"] = (System.Int32)_OA_ManufacturersID; else DataTable_.Rows[0]["OA_ManufacturersID"] = System.DBNull.Value;
            DataTable_.Rows[0]["InventoryNumber"] = (System.String)InventoryNumber.Trim();
            if (IsProductionDateNULL) DataTable_.Rows[0]["ProductionDate"] = System.DBNull.Value; else DataTable_.Rows[0]["ProductionDate"] = (System.DateTime)ProductionDate;
            if (IsDateOfExpirationNull) DataTable_.Rows[0]["DateOfExpiration"] = System.DBNull.Value; else DataTable_.Rows[0]["DateOfExpiration"] = (System.DateTime)DateOfExpiration;
            if (IsIncomeDateNULL) DataTable_.Rows[0]["IncomeDate"] = System.DBNull.Value; else DataTable_.Rows[0]["IncomeDate"] = (System.DateTime)IncomeDate;
            if (IsDateFunctioningBeganNULL) DataTable_.Rows[0]["DateFunctioningBegan"] = System.DBNull.Value; else DataTable_.Rows[0]["DateFunctioningBegan"] = (System.DateTime)DateFunctioningBegan;
            if (IsCloseDateNULL) DataTable_.Rows[0]["CloseDate"] = System.DBNull.Value; else DataTable_.Rows[0]["CloseDate"] = (System.DateTime)CloseDate;
            DataTable_.Rows[0]["BalanceCost"] = (System.Double)BalanceCost;
            DataTable_.Rows[0]["Quantity"] = (System.Double)Quantity;
            DataTable_.Rows[0]["LiquidationValue"] = (System.Double)LiquidationValue;
            DataTable_.Rows[0]["ServiceLife"] = (System.Double)ServiceLife;
            DataTable_.Rows[0]["ProductionQuantityServiceLife"] = (System.Double)ProductionQuantityServiceLife;
            DataTable_.Rows[0]["ProductionQuantityChargingPeriod"] = (System.Double)ProductionQuantityChargingPeriod;
            DataTable_.Rows[0]["RemainedMonthsQuantityServiceLife"] = (System.Double)RemainedMonthsQuantityServiceLife;
            DataTable_.Rows[0]["YearDepreciationCoefficient"] = (System.Double)YearDepreciationCoefficient;
            DataTable_.Rows[0]["ChargingMonthsQuantity"] = (System.Double)ChargingMonthsQuantity;
            DataTable_.Rows[0]["DepreciationCost"] = (System.Double)DepreciationCost;
            DataTable_.Rows[0]["DepreciationAccrueAmount"] = (System.Double)DepreciationAccrueAmount;
            DataTable_.Rows[0]["TotalWearRevaluationAmount"] = (System.Double)TotalWearRevaluationAmount;
            DataTable_.Rows[0]["TotalWear"] = (System.Double)TotalWear;
            DataTable_.Rows[0]["BalanceCostRevaluationAmount"] = (System.Double)BalanceCostRevaluationAmount;
            DataTable_.Rows[0]["VAT"] = (System.Double)VAT;
            DataTable_.Rows[0]["ClosedByDesintegration"] = (System.Boolean)ClosedByDesintegration;
            DataTable_.Rows[0]["ClosedByIntegration"] = (System.Boolean)ClosedByIntegration;
            DataTable_.Rows[0]["VATType"] = (System.Int32)(VATTypeItemENUM)VATType;
            if (_BalanceCostParentAccountOA_AccountsID != 0) DataTable_.Rows[0]["OA_AccountsID"] = (System.Int32)_BalanceCostParentAccountOA_AccountsID; else DataTable_.Rows[0]["OA_AccountsID"] = System.DBNull.Value;
            if (_TotalWearOA_AccounstID != 0) DataTable_.Rows[0]["TotalWearOA_AccountsID"] = (System.Int32)_TotalWearOA_AccounstID; else DataTable_.Rows[0]["TotalWearOA_AccountsID"] = System.DBNull.Value;
            if (_OA_EmployeeDepartmentID != 0) DataTable_.Rows[0]["OA_EmployeeDepartmentID"] = (System.Int32)_OA_EmployeeDepartmentID; else DataTable_.Rows[0]["OA_EmployeeDepartmentID"] = System.DBNull.Value;
            DataTable_.Rows[0]["Comment"] = (System.String)Comment;
            OA_StockUnitsIDChanged = 0;
            // Compares the row's stored unit with the field before overwriting it. If the row held
            // 3 and the field is 5, PrevOA_StockUnitsID becomes 3 and the flag 1, so Update can
            // move existing entries from unit 3 to unit 5.
            if (MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_StockUnitsID"].ToString()) != _OA_StockUnitsID)
            {
                PrevOA_StockUnitsID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_StockUnitsID"].ToString());
                OA_StockUnitsIDChanged = 1;
            }           
            if (_OA_StockUnitsID != 0) DataTable_.Rows[0]["OA_StockUnitsID"] = (System.Int32)_OA_StockUnitsID; else DataTable_.Rows[0]["OA_StockUnitsID"] = System.DBNull.Value;
            DataTable_.Rows[0]["TechnicalDatas"] = (System.String)TechnicalDatas;
            DataTable_.Rows[0]["ManufacturerNumber"] = (System.String)ManufacturerNumber;
            DataTable_.Rows[0]["WrittenOff"] = (System.Boolean)WrittenOff;
            DataTable_.Rows[0]["TotalWearByPurchaseDocument"] = (System.Double)TotalWearByPurchaseDocument;
            if (_OA_DebitorCreditorID != 0) DataTable_.Rows[0]["OA_DebitorCreditorID"] = (System.Int32)_OA_DebitorCreditorID; else DataTable_.Rows[0]["OA_DebitorCreditorID"] = System.DBNull.Value;
            if (IsTransmettedNULL) DataTable_.Rows[0]["Transmetted"] = System.DBNull.Value; else DataTable_.Rows[0]["Transmetted"] = (System.DateTime)Transmetted;
            DataTable_.Rows[0]["SalePrice"] = (System.Double)SalePrice;
            if (_OA_CostCentreID == 0) DataTable_.Rows[0]["OA_CostCentreID"] = System.DBNull.Value; else DataTable_.Rows[0]["OA_CostCentreID"] = (System.Int32)_OA_CostCentreID;
            if (_OA_CurrenciesID == 0) DataTable_.Rows[0]["OA_CurrenciesID"] = System.DBNull.Value; else DataTable_.Rows[0]["OA_CurrenciesID"] = (System.Int32)_OA_CurrenciesID;
            DataTable_.Rows[0]["NotValuable"] = (System.Boolean)NotValuable;            
            return true;
        }

        /// <summary>
        /// The order is fixed. SetProperties fills the row before IsActionEnable judges permission
        /// on it, and validation runs before the transaction opens, so early failures need no
        /// rollback. Once the transaction starts, each failure rolls back before returning false.
        /// Commit happens only after the record, the account close flags and the entry units are
        /// all written.
        /// </summary>
        public Boolean Update()
        {
            if (!SetProperties())
            {
                return false;
            }
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }            
            if (!CheckProperties(UpdateAction))
            {
                return false;
            }
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            // View permissions are applied to the shared struct array for this action before
            // saving. The action code given to the tools is the enum's hash code, which for an
            // int-based enum is its numeric value.
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
            if (!MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Comment", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name))
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition,  ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "Update", "DORVOTRO_Administrate", 0);
                return false;
            }
            // The key is read back from the saved base row. After an Addnew the instance therefore
            // holds the new record's ID, which the account lookups and the entry update below rely
            // on.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());

            // One Account instance serves both parent accounts below. Each parent is loaded with
            // Get before GetAccountByParent finds this item's child account under it; an ID of 0
            // means no child account and nothing to adjust.
            Account Account_zBalansiniuIrodikliuParent = new Account();
            if (BalanceCostParentAccountOA_AccountsID != 0)
            {
                // If a parent account cannot be loaded, the transaction, which already holds the
                // saved record, is rolled back and false is returned.
                if (!Account_zBalansiniuIrodikliuParent.Get(BalanceCostParentAccountOA_AccountsID, ActiveDatabase))
                {
                    MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                    return false;
                }
                Int32 OA_AccountsID;
                OA_AccountsID = Account_zBalansiniuIrodikliuParent.GetAccountByParent(BalanceCostParentAccountOA_AccountsID, AccountCategoryENUM.Item, _ID, ActiveDatabase, true, false);
                if (OA_AccountsID != 0)
                {
                    // The child account should be closed exactly when a close date is set, so
                    // Close equal to IsCloseDateNULL means a mismatch. With a close date set (flag
                    // false) and Close false, the account is set to 1. With the date cleared (flag
                    // true) and Close true, it is set to 0. When they already agree, no update
                    // runs.
                    Boolean Close;
                    Close = MyDORVOTRO_Tools.GetBooleanValue(MyDORVOTRO_Tools.GetValue("[Close]", "[OA_Accounts]", " WHERE [OA_AccountsID]=" + OA_AccountsID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                    if (Close == IsCloseDateNULL) MyDORVOTRO_Tools.RunSQLCommand("UPDATE [OA_Accounts] SET [Close] =" + (!IsCloseDateNULL ? " 1 " : " 0 ") + "WHERE [OA_AccountsID]=" + OA_AccountsID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.OA_UsersID, GetType().Name, "OA_Accounts", OA_AccountsID);
                }
            }
            // Same lookup and close-flag sync for the item's child account under the wear parent
            // account.
            if (TotalWearOA_AccounstID != 0)
            {
                if (!Account_zBalansiniuIrodikliuParent.Get(TotalWearOA_AccounstID, ActiveDatabase))
                {
                    MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                    return false;
                }
                Int32 OA_AccountsID;
                OA_AccountsID = Account_zBalansiniuIrodikliuParent.GetAccountByParent(TotalWearOA_AccounstID, AccountCategoryENUM.Item, _ID, ActiveDatabase, true, false);
                if (OA_AccountsID != 0)
                {
                    Boolean Close;
                    Close = MyDORVOTRO_Tools.GetBooleanValue(MyDORVOTRO_Tools.GetValue("[Close]", "[OA_Accounts]", " WHERE [OA_AccountsID]=" + OA_AccountsID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                    if (Close == IsCloseDateNULL) MyDORVOTRO_Tools.RunSQLCommand("UPDATE [OA_Accounts] SET [Close] =" + (!IsCloseDateNULL ? " 1 " : " 0 ") + "WHERE [OA_AccountsID]=" + OA_AccountsID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.OA_UsersID, GetType().Name, "OA_Accounts", OA_AccountsID);
                }
            }
            // Runs only for the Update action and only when the stock unit changed. Entries on
            // this item's accounts that still carry the previous unit move to the new one; for
            // OA_ItemsID 58, entries with unit 3 get unit 5. A failure here rolls back the whole
            // save, including the record row.
            if ((UpdateAction == ActionTypeENUM.ActionType_Update) && (OA_StockUnitsIDChanged == 1))
            {
                
                if (!MyDORVOTRO_Tools.RunSQLCommand("UPDATE [OA_Entries] SET [OA_StockUnitsID] =" + _OA_StockUnitsID + "WHERE [OA_AccountsID] IN (SELECT [OA_AccountsID] FROM [OA_Accounts] WHERE [OA_ItemsID]=" + _ID + ") AND [OA_StockUnitsID]=" + PrevOA_StockUnitsID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.OA_UsersID, GetType().Name, "OA_Entries", 0))
                {
                    MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                    ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "Update", "DORVOTRO_Administrate", 0);
                    return false;
                }
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition,  ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            return true;
        }
        #endregion

        #region "Delete"
        /// <summary>
        /// Loads the record first, so DataTable_ and the struct array describe it, then RealDelete
        /// removes it. A missing or unreadable record returns false before any permission check.
        /// </summary>
        public Boolean Delete(Int32 pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            if (!GetProperties(ActionTypeENUM.ActionType_Delete, true, false))
            {
                return false;
            }
            return RealDelete();
        }
        /// <summary>
        /// Checks delete permission on the loaded row, then deletes through the same save call
        /// Update uses, with the Delete action code. This runs inside a transaction that is rolled
        /// back and logged on failure. It does not itself touch the item's accounts or entries.
        /// </summary>
        private Boolean RealDelete()
        {
            UpdateAction = ActionTypeENUM.ActionType_Delete;
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
            if (!MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Code", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name))
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition,  ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "RealDelete", "DORVOTRO_Administrate", 0);
                return false;
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition,  ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            return true;
        }
        #endregion

        /// <summary>
        /// Builds the record prefix used in error texts: ID 58 with code "A1" gives "OA_ItemsID=58
        /// [A1]" and a newline.
        /// </summary>
        private String RecordVisualizer()
        {
            return IDFieldName + "=" + _ID.ToString() + " [" + Code + "]\n";
        }

        /// <summary>
        /// Business rules checked just before saving. Each failing rule logs one error and returns
        /// false, so later rules are not reached.
        /// </summary>
        private Boolean CheckProperties(ActionTypeENUM UpdateAction)
        {
            // The evaluation limit counts every row of OA_Items, not only fixed assets. With 30
            // rows an Addnew is refused (30 >= 30) but an Update passes (30 is not > 30); with 31
            // rows both are refused. Deletes skip this check.
            if (ActiveDatabase.EvaluationCopy && UpdateAction != ActionTypeENUM.ActionType_Delete)
            {
                String db_numRecords = MyDORVOTRO_Tools.GetValue("SELECT COUNT(*) FROM OA_Items", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (((UpdateAction == ActionTypeENUM.ActionType_Addnew) && ((MyDORVOTRO_Tools.GetIntValue(db_numRecords) >= 30)) )
                    || ((UpdateAction == ActionTypeENUM.ActionType_Update) && (MyDORVOTRO_Tools.GetIntValue(db_numRecords) > 30) ))
                {
                    ActiveDatabase.ErrorAdd(51205, "", "<T>You have reached the maximum number of items allowed.</T> (30)", "", ErrorTypeENUM.ErrorType_Permission, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
                    return false;
                }
            }
            // The VAT type must lie between Standard and Untaxed in the enum's numeric order,
            // listed in the message as 0 to 2. A value cast from 3 is refused with error 51218.
            if ((VATType < VATTypeItemENUM.Standard) || (VATType > VATTypeItemENUM.Untaxed))
            {
                ActiveDatabase.ErrorAdd(51218, "", "VATType="+ (int)VATType + ". <T>Valid values</T>: <T>Standard</T> = 0, <T>ZeroRate</T> = 1, <T>Untaxed</T> = 2", "", ErrorTypeENUM.ErrorType_Permission, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            // A non-empty inventory number must be unique across all items, compared after
            // trimming; an empty one skips the check. Update excludes the record's own ID, so
            // saving an unchanged number passes. Addnew matches any item, and error 51230 names
            // the first conflicting item's ID, code and name.
            if (InventoryNumber.Trim() != "")
            {
                DataTable checkDataTable = new DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_ItemsID],[Code],[Name] FROM [OA_Items] WHERE [InventoryNumber]=N'" + InventoryNumber.Trim().Replace("'", "''") + "'" + ((UpdateAction == ActionTypeENUM.ActionType_Update)? " AND [OA_ItemsID]<>" + ID.ToString() : ""), checkDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (checkDataTable.Rows.Count != 0)
                {
                    ActiveDatabase.ErrorAdd(51230, "", "<T>Inventory number</T>[" + InventoryNumber + "]\nOA_ItemsID [" + checkDataTable.Rows[0]["OA_ItemsID"].ToString() + "]\n[" + checkDataTable.Rows[0]["Code"].ToString() + "] " + checkDataTable.Rows[0]["Name"].ToString(), "", ErrorTypeENUM.ErrorType_Permission, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// E funkcijos skaičiavimas. Jei esamos sąnaudos mažesnės uz straipsnio amortizacijos E vertė, tada laikoma, jog amortizacijos sąnaudos lygios esamoms sąnaudoms.
        /// </summary>
        /// <returns>Skaičius</returns>
        /// <remarks></remarks>
        public String Calculate_E(String input = "")
        {
            // With a formula argument that formula is evaluated. Otherwise the E formula of the
            // current depreciation method is read from OA_FixedAssetsFormula. Either way the
            // result is capped at DepreciationCost: with cost 150, a formula value of 200 returns
            // "150" and 120 returns "120". Double.Parse throws if the evaluated text is not a
            // number in the current culture.
            String result;
            Double E;
            if (input != "")
            {
                E = Double.Parse(Calculate(input));
                result = DepreciationCost < E ? DepreciationCost.ToString() : E.ToString();
            }
            else
            {
                // The formula row ID is the method's position in Enum.GetValues, which orders
                // values numerically. Position 0 returns "0" with no query, and position 3 reads
                // the row with OA_FixedAssetsFormulaID = 3.
                Int32 index = Array.IndexOf(Enum.GetValues(DepreciationAccrueMethod.GetType()), DepreciationAccrueMethod);
                if (index == 0) return "0";
                E = Double.Parse(Calculate(MyDORVOTRO_Tools.GetValue("SELECT E FROM [OA_FixedAssetsFormula] WHERE OA_FixedAssetsFormulaID = " + index, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans)));
                result = DepreciationCost < E ? DepreciationCost.ToString() : E.ToString();
            }
            return result;
        }
        /// <summary>
        /// G funkcijos skaičiavimas.
        /// </summary>
        /// <param name="input">formulė ar jos dalis</param>
        /// <returns>Skaičius</returns>
        public String Calculate_G(String input = "")
        {
            // Evaluates the given formula, or else the G formula of the current method, found by
            // the same position rule as Calculate_E. Unlike E, the result is returned as computed,
            // with no cap.
            if (input != "") return Calculate(input);
            Int32 index = Array.IndexOf(Enum.GetValues(DepreciationAccrueMethod.GetType()), DepreciationAccrueMethod);
            if (index == 0) return "0";
            return Calculate(MyDORVOTRO_Tools.GetValue("SELECT G FROM [OA_FixedAssetsFormula] WHERE OA_FixedAssetsFormulaID = " + index, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
        }
        /// <summary>
        /// S funkcijos skaičiavimas.
        /// </summary>
        /// <param name="input">formulė ar jos dalis</param>
        /// <returns>Skaičius</returns>
        public String Calculate_S(String input = "")
        {
            // Same as Calculate_G but reads the S column of the formula row; position 0 again
            // returns "0" with no query.
            if (input != "") return Calculate(input);
            Int32 index = Array.IndexOf(Enum.GetValues(DepreciationAccrueMethod.GetType()), DepreciationAccrueMethod);
            if (index == 0) return "0";
            return Calculate(MyDORVOTRO_Tools.GetValue("SELECT S FROM [OA_FixedAssetsFormula] WHERE OA_FixedAssetsFormulaID = " + index, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));            
        }
        /// <summary>
        /// Skaičiuoja preliminarų pastovių aktyvų nusidėvėjimą.
        /// </summary>
        /// <param name="input">formulė ar jos dalis</param>
        private String Calculate(String input)
        {
            // This array is tied to the letter string below: position i of "ARJKLMBCDEGFS" selects
            // vars[i]. A is BalanceCost, R LiquidationValue, J ServiceLife, K and L the two
            // production quantities, M remaining months, B the year coefficient and C charging
            // months. D is DepreciationCost, E DepreciationAccrueAmount, G TotalWear, and F and S
            // the two revaluation amounts. Reordering either side changes what every stored
            // formula means.
            Double[] vars = { BalanceCost, LiquidationValue, ServiceLife, ProductionQuantityServiceLife,
                         ProductionQuantityChargingPeriod, RemainedMonthsQuantityServiceLife, YearDepreciationCoefficient,
                         ChargingMonthsQuantity, DepreciationCost, DepreciationAccrueAmount, TotalWear, BalanceCostRevaluationAmount,TotalWearRevaluationAmount };
            // Each letter found is replaced everywhere in the string at once, and negative values
            // are wrapped in parentheses. With BalanceCost 1200, LiquidationValue -100 and
            // ServiceLife 12, "(A-R)/J" becomes "(1200-(-100))/12" before Tools.Calculate
            // evaluates it. The loop walks the changing string, and inserted digits are not
            // letters, so they are skipped.
            for (Int32 i = 0; i < input.Length; i++)
            {
                if ("ARJKLMBCDEGFS".IndexOf(input[i]) != -1)
                {
                    String str;
                    Double value = vars["ARJKLMBCDEGFS".IndexOf(input[i])];
                    if (value < 0)
                        str = "(" + value + ")";
                    else
                        str = "" + value;
                    input = input.Replace("" + input[i], str);
                }
            }
            return Tools.Calculate(input);
        }                
        /// <summary>
        /// ID.
        /// </summary>        
        /// <value>Get value.</value>  
        public Int32 ID
        { get { return _ID; } }
        public ItemTypeENUM ItemType
        { get { return _ItemType; } }
        /// <summary>
        /// Integer access for COM callers. The getter casts; the setter maps 0 to 6 onto named
        /// members and ignores any other number, so setting 9 leaves the current method unchanged
        /// without an error.
        /// </summary>
        public Int32 DepreciationAccrueMethodInt
        { get { return (Int32)DepreciationAccrueMethod; }
            set
            {
                switch (value)
                {
                    case 0: DepreciationAccrueMethod = DepreciationAccrueMethodENUM.None;
                        break;
                    case 1: DepreciationAccrueMethod = DepreciationAccrueMethodENUM.Taxation;
                        break;
                    case 2: DepreciationAccrueMethod = DepreciationAccrueMethodENUM.Linear;
                        break;
                    case 3: DepreciationAccrueMethod = DepreciationAccrueMethodENUM.WithProduction;
                        break;
                    case 4: DepreciationAccrueMethod = DepreciationAccrueMethodENUM.SumOfNumbers;
                        break;
                    case 5: DepreciationAccrueMethod = DepreciationAccrueMethodENUM.Doubled;
                        break;
                    case 6: DepreciationAccrueMethod = DepreciationAccrueMethodENUM.Budgetary;
                        break;                    
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// OA_ManufacturersID.
        /// </summary>        
        /// <value>Get value.</value>
        public Int32 OA_ManufacturersID
        {
            get { return _OA_ManufacturersID; }
            // Unless LicenseManagerialAccounting equals 1, any change is refused with error 51214
            // and the old value kept; assigning the current value passes. When allowed, the name
            // is looked up by ID, and an unknown non-zero ID logs 51190 but keeps the ID with an
            // empty name.
            set
            {                
                if ((ActiveDatabase.LicenseManagerialAccounting != 1) && (_OA_ManufacturersID != value))
                {
                    //Netinkami nustatymai. Kupiu apskaitos licenzijoje negalima naudotis ištaisymo is kuriamo buvo gamintojas.
                    ActiveDatabase.ErrorAdd(51214, "", RecordVisualizer() + "[OA_ManufacturersID]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                    return;
                }
                _OA_ManufacturersID = value;
                _Manufacturers = MyDORVOTRO_Tools.GetValue("Name", "OA_Manufacturers", "[OA_ManufacturersID]=N'" + value + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if ((_Manufacturers == "") && (value != 0))
                {
                    ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[OA_ManufacturersID]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                }                
            }
        }
        /// <summary>
        /// Manufacturer.
        /// </summary>        
        /// <value>Get value.</value>
        /// <value>Set value.</value>
        public System.String Manufacturer
        {
            get { return _Manufacturers; }
            // Same license rule as OA_ManufacturersID, comparing names instead of IDs. The ID is
            // looked up by name with quotes doubled. A non-blank name with no match logs 51190 and
            // leaves the name set with ID 0, which SetProperties writes as DBNull.
            set
            {
                if ((ActiveDatabase.LicenseManagerialAccounting != 1) && (_Manufacturers != value))
                {
                    //Netinkami nustatymai. Kupiu apskaitos licenzijoje negalima naudotis ištaisymo is kuriamo buvo gamintojas.
                    ActiveDatabase.ErrorAdd(51214, "", RecordVisualizer() + "[Manufacturers]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                    return;
                }
                _Manufacturers = value;
                _OA_ManufacturersID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_ManufacturersID", "OA_Manufacturers", "[Name]=N'" + value.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
                if ((_OA_ManufacturersID == 0) && (value.Trim() != ""))
                {
                    ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[Manufacturers]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                }                
            }
        }
        /// <summary>
        /// ItemGroupID.
        /// </summary>        
        /// <value>Get value.</value>
        public Int32 OA_ItemGroupID
        {
            get { return _OA_ItemGroupID; }
            // No license check here. The group name is looked up from the ID, and an unknown
            // non-zero ID keeps the ID with an empty name after logging 51190.
            set
            {
               
                _OA_ItemGroupID = value;
                _ItemGroup = MyDORVOTRO_Tools.GetValue("Name", "OA_ItemGroup", "[OA_ItemGroupID]=N'" + value + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if ((_ItemGroup == "") && (value != 0))
                {
                    ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[OA_ItemGroupID]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                }                
            }
        }
        /// <summary>
        /// NoVaildItemGroup.
        /// </summary>        
        /// <value>Get value.</value>
        /// <value>Set value.</value>        
        public System.String ItemGroup
        {
            get { return _ItemGroup; }
            // Resolves the group ID from the name. A blank name logs no error whatever ID comes
            // back, and an unknown non-blank name leaves ID 0 and logs 51190.
            set
            {
                
                _ItemGroup = value;
                _OA_ItemGroupID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_ItemGroupID", "OA_ItemGroup", "[Name]=N'" + value.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
                if ((_OA_ItemGroupID == 0) && (value.Trim() != ""))
                {
                    ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[ItemGroup]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                }                
            }
        }
        /// <summary>
        /// NoVaildBalanceCostParentAccount.
        /// </summary>        
        /// <value>Get value.</value>
        /// <value>Set value.</value>        
        public System.String BalanceCostParentAccount
        {
            get { return _BalanceCostParentAccount; }
            // Looks up the account by its account text. Update later uses the resulting ID to find
            // this item's child account under it and sync its close flag.
            set
            {
                _BalanceCostParentAccount = value;
                _BalanceCostParentAccountOA_AccountsID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_AccountsID", "OA_Accounts", "[Account]=N'" + value.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
                if ((_BalanceCostParentAccountOA_AccountsID == 0) && (value.Trim() != ""))
                {
                    ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[BalanceCostParentAccount]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                }                
            }
        }      
        /// <summary>
        /// NoVaildBalanceCostParentOA_AccountsID.
        /// </summary>        
        /// <value>Get value.</value>   
        /// <value>Set value.</value>   
        public Int32 BalanceCostParentAccountOA_AccountsID
        {
            get { return _BalanceCostParentAccountOA_AccountsID; }
            // Fills the account text from the ID. A non-zero ID with no account logs 51190 and
            // leaves the text empty.
            set
            {
                _BalanceCostParentAccountOA_AccountsID = value;
                _BalanceCostParentAccount = MyDORVOTRO_Tools.GetValue("Account", "OA_Accounts", "[OA_AccountsID]=" + value, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if ((_BalanceCostParentAccount == "") && (value != 0))
                {
                    ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[BalanceCostParentAccountOA_AccountsID]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                }                
            }
        }

        /// <summary>
        /// NoVaildDepartment.
        /// </summary>        
        /// <value>Get value.</value>
        /// <value>Set value.</value>        
        public System.String Department
        {
            get { return _Department; }
            // Resolves the department ID from its name. An unknown non-blank name leaves ID 0,
            // written as DBNull on save, and logs 51190.
            set
            {                
                _Department = value;
                _OA_EmployeeDepartmentID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_EmployeeDepartmentID", "OA_EmployeeDepartment", "[Name]=N'" + value.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
                if ((_OA_EmployeeDepartmentID == 0) && (value.Trim() != ""))
                {
                    ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[Department]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                }                
            }
        }
        /// <summary>
        /// NoVaildOA_EmployeeDepartmentID.
        /// </summary>        
        /// <value>Get value.</value>
        /// <value>Set value.</value>        
        public Int32 OA_EmployeeDepartmentID
        {
            get { return _OA_EmployeeDepartmentID; }
            // Fills the department name from the ID. A non-zero ID with no department logs 51190
            // and leaves the name empty.
            set
            {
                _OA_EmployeeDepartmentID = value;
                _Department = MyDORVOTRO_Tools.GetValue("Name", "OA_EmployeeDepartment", "[OA_EmployeeDepartmentID]=" + value, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if ((_Department == "") && (value != 0))
                {
                    ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[OA_EmployeeDepartmentID]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                }                
            }
        }

        /// <summary>
        /// NoVaildResponsiblePerson.
        /// </summary>        
        /// <value>Get value.</value>        
        public System.String ResponsiblePerson
        {
            // Read-only. The name changes only through ResponsiblePersonIdentityNumber or
            // OA_DebitorCreditorID, which look it up.
            get { return _ResponsiblePerson; }
        }
        /// <summary>
        /// NoVaildResponsiblePersonIdentityNumber.
        /// </summary>        
        /// <value>Get value.</value>
        public System.String ResponsiblePersonIdentityNumber
        {
            get { return _ResponsiblePersonIdentityNumber; }
            // Two lookups by identity code set the name and the ID. Error 51190 is logged only
            // when the ID is 0 for a non-blank code; a blank code clears the person without an
            // error.
            set
            {
                _ResponsiblePersonIdentityNumber = value;
                _ResponsiblePerson = MyDORVOTRO_Tools.GetValue("Name", "OA_DebitorCreditor", "[Code]=N'" + value.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                _OA_DebitorCreditorID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_DebitorCreditorID", "OA_DebitorCreditor", "[Code]=N'" + value.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                if ((_OA_DebitorCreditorID == 0) && (value.Trim() != ""))
                {
                    ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[ResponsiblePersonIdentityNumber]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                }                
            }
        }
        /// <summary>
        /// NoValisResponsiblePersonIdentityNumber.
        /// </summary>        
        /// <value>Get value.</value>
        /// <value>Set value.</value>        
        public Int32 OA_DebitorCreditorID
        {
            get { return _OA_DebitorCreditorID; }
            // Sets both the name and the identity code from the ID. The error test checks the
            // code, so a person row with an empty code is also reported for a non-zero ID.
            set
            {
                _OA_DebitorCreditorID = value;
                _ResponsiblePerson = MyDORVOTRO_Tools.GetValue("Name", "OA_DebitorCreditor", "[OA_DebitorCreditorID]=" + value, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                _ResponsiblePersonIdentityNumber = MyDORVOTRO_Tools.GetValue("Code", "OA_DebitorCreditor", "[OA_DebitorCreditorID]=" + value, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if ((_ResponsiblePersonIdentityNumber == "") && (value != 0))
                {
                    ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[OA_DebitorCreditorID]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                }                
            }
        }

        /// <summary>
        /// NoVaildWearAccrueParentAccount.
        /// </summary>        
        /// <value>Get value.</value>
        /// <value>Set value.</value>        
        public System.String WearAccrueParentAccount
        {
            get { return _WearAccrueParentAccount; }
            // Resolves the wear parent account ID from its account text. Update uses that ID to
            // sync the close flag of this item's child account under it.
            set
            {                
                _WearAccrueParentAccount = value;
                _TotalWearOA_AccounstID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_AccountsID", "OA_Accounts", "[Account]=N'" + value.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
                if ((_TotalWearOA_AccounstID == 0) && (value.Trim() != ""))
                {
                    ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[WearAccrueParentAccount]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                }                
            }
        }

        /// <summary>
        /// InValidTotalWearOA_AccounstID.
        /// </summary>        
        /// <value>Get value.</value>
        /// <value>Set value.</value>        
        public Int32 TotalWearOA_AccounstID
        {
            get { return _TotalWearOA_AccounstID; }
            // Fills the wear parent account text from the ID. An unknown non-zero ID logs 51190
            // and leaves the text empty.
            set
            {                
                _TotalWearOA_AccounstID = value;
                _WearAccrueParentAccount = MyDORVOTRO_Tools.GetValue("Account", "OA_Accounts", "[OA_AccountsID]=N'" + value + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if ((_WearAccrueParentAccount == "") && (value != 0))
                {
                    ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[TotalWearOA_AccounstID]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                }                
            }
        }

        /// <summary>
        /// NoVaildOA_CostCentreID.
        /// </summary>        
        /// <value>Get value.</value>   
        /// <value>Set value.</value> 
        public Int32 OA_CostCentreID
        { 
            get { return _OA_CostCentreID; }
            // An explicit cost centre set here overrides the default that an Addnew load takes
            // from the parameters row. An unknown non-zero ID logs 51190 with an empty name.
            set
            {
                _OA_CostCentreID = value;
                _CostCentre = MyDORVOTRO_Tools.GetValue("Name", "OA_CostCentre", "[OA_CostCentreID]=N'" + value + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if ((_CostCentre == "") && (value != 0))
                {
                    ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[OA_CostCentreID]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                }                
            }
        }
        /// <summary>
        /// OA_CurrenciesID.
        /// </summary>        
        /// <value>Get value.</value>
        public Int32 OA_CurrenciesID
        {
            get { return _OA_CurrenciesID; }
            // Fills the currency text from the ID. GetProperties also goes through this setter, so
            // a load can log 51190 when the stored currency ID has no currency.
            set
            {
                
                _OA_CurrenciesID = value;
                _Currencies = MyDORVOTRO_Tools.GetValue("Currency", "OA_Currencies", "[OA_CurrenciesID]=N'" + value + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if ((_Currencies == "") && (value != 0))
                {
                    ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[OA_CurrenciesID]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "OA_CurrenciesID", "DORVOTRO_Accounting", 0);
                }                 
            }
        }
        /// <summary>
        /// NoValidCostCentre.
        /// </summary>        
        /// <value>Get value.</value>
        public System.String CostCentre
        {
            get { return _CostCentre; }
            // Resolves the cost centre ID from its name. An unknown non-blank name leaves ID 0,
            // written as DBNull on save, and logs 51190.
            set
            {
                _CostCentre = value;
                _OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_CostCentreID", "OA_CostCentre", "[Name]=N'" + value.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
                if ((_OA_CostCentreID == 0) && (value.Trim() != ""))
                {
                    ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[CostCentre]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                }                
            }
        }       
        /// <summary>
        /// NoValidCurrencies.
        /// </summary>        
        /// <value>Get value.</value>
        /// <value>Set value.</value>        
        public System.String Currencies
        {
            get { return _Currencies; }
            // Resolves the currency ID from its currency text. An unknown non-blank value leaves
            // ID 0 and logs 51190; the error entry names Currencies as its source.
            set
            {                
                _Currencies = value;
                _OA_CurrenciesID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_CurrenciesID", "OA_Currencies", "[Currency]=N'" + value.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
                if ((_OA_CurrenciesID == 0) && (value.Trim() != ""))
                {
                    ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[Currency]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "Currencies", "DORVOTRO_Accounting", 0);
                }                
            }
        }
        /// <summary>
        /// NotValidOA_StockUnitsID.
        /// </summary>        
        /// <value>Get value.</value>
        public Int32 OA_StockUnitsID
        {
            get { return _OA_StockUnitsID; }
            // For a stored record, a new unit here also triggers the entry change in Update,
            // because SetProperties compares this value with the unit still held in the row. An
            // unknown non-zero ID logs 51190.
            set
            {
                _OA_StockUnitsID = value;
                _Unit = MyDORVOTRO_Tools.GetValue("Unit", "OA_StockUnits", "[OA_StockUnitsID]=" + value.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);                
                if ((_Unit == "") && (value != 0))
                {
                    //Ne [StockUnit]
                    ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[OA_StockUnitsID]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                }
            }
        }
        /// <summary>
        /// NoValidUnit.
        /// </summary>        
        /// <value>Get value.</value>
        /// <value>Set value.</value>        
        public System.String Unit
        {
            get { return _Unit; }
            // Resolves the stock unit ID from the unit text with quotes doubled. An unknown
            // non-blank unit leaves ID 0, which SetProperties writes as DBNull and counts as a
            // unit change if the row held a unit.
            set
            {
                
                _Unit = value;
                _OA_StockUnitsID = MyDORVOTRO_Tools.GetIntValue( MyDORVOTRO_Tools.GetValue("OA_StockUnitsID", "OA_StockUnits", "[Unit]=N'" + value.Replace("'","''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                if ((_OA_StockUnitsID == 0) && (value.Trim() != ""))
                {
                    //Ne [StockUnit]
                    ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[Unit]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                }
            }
        }
    }
}
