/*
 * Loads, creates, copies, edits and deletes one service record stored as a row of OA_Items, and
 * lists such records through the ViewOA_Service view filtered to item type 2. Get, GetByID,
 * AddNew, Duplicate, Delete and ListFillData first store the passed DataBase in ActiveDatabase.
 * That object supplies the connections, transactions, permission checks and error log for every
 * later query, so the lookup setters work only after one of those calls. GetProperties or
 * PrepareNewProperties fill the record arrays, SetProperties copies the public values into the
 * editable row, and Update or RealDelete save that row inside a transaction. The list methods use
 * their own pair of arrays, so listing leaves a loaded record untouched.
 */
using System;
using System.Data.SqlServerCe;
using System.Data.SqlClient;
using System.Data;
using System.Reflection;
using System.Runtime.InteropServices;
using GalmeBex;



namespace OA_BusinessObject
{
    /// <summary>
    /// Visible to COM clients. An instance keeps one record's values and its working tables between
    /// calls, so calls must follow an order: load or prepare the record, change values, then
    /// Update.
    /// </summary>
    [ComVisible(true)]
    public class Service
    {
        /// <summary>
        /// Helper that runs the lookups, reads, saves and transactions. After a failed call, its
        /// ErrorNumber, ErrorDescription and ErrorCommand are read to fill the error entry.
        /// </summary>
        DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
        /// <summary>
        /// Context assigned by the entry methods. It is null until one of them runs, so setters,
        /// ClearPublicVariables and Update that dereference it fail before then.
        /// </summary>
        private DataBase ActiveDatabase;
        /// <summary>
        /// Drives ClearPublicVariables, where add-new zeroes the ID, and is passed to the
        /// permission check and the save as the action to perform.
        /// </summary>
        public ActionTypeENUM UpdateAction;
        /// <summary>
        /// Key of the current record. It is 0 for a new or duplicated record and is read back from
        /// the saved row after Update.
        /// </summary>
        private int _ID;
        private int _OA_StockUnitsID;
        /// <summary>
        /// The setters keep each name and ID pair (unit, currency, item group, expense account) in
        /// step by looking up one side from the other.
        /// </summary>
        private string _Unit;
        private string _ExpenseAccountForServicePurchase;
        private int _OA_AccountsID;
        private int _OA_CurrenciesID;
        private string _Currencies;
        private string _Code;
        

        public string Code
        {
            set
            {
                // Environment.NewLine sequences are removed, so a pasted multi-line code is stored
                // on one line. A null value throws here.
                _Code = value.Replace(Environment.NewLine, "");
            }
            get
            {
                return _Code;
            }
        }
        public string Name;
        public string Comment;
        public DateTime CloseDate;
        /// <summary>
        /// True means NULL is written and CloseDate is ignored, since a DateTime alone cannot hold
        /// NULL.
        /// </summary>
        public bool IsCloseDateNULL;
        public VATTypeItemENUM VATType;
        private string _ItemGroup;
        private int _OA_ItemGroupID;
        public double SalePrice;
        public string Unit
        {
            set
            {
                _Unit = value;
                // Finds the unit's ID by its text. Quotes are doubled so the text stays one SQL
                // literal, e.g. Men's becomes Men''s. A null value throws on Replace.
                _OA_StockUnitsID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_StockUnitsID", "OA_StockUnits", "[Unit]=N'" + value.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                // When nothing matches and the text isn't blank, an error is logged but _Unit
                // keeps the given text. SetProperties then writes NULL because the ID is 0.
                if (_OA_StockUnitsID == 0 && value.Trim() != "")
                {
                    ActiveDatabase.ErrorAdd( 51190, "", RecordVisualizer() + "[Unit]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting");
                    return;
                }
            }
            get
            {
                return _Unit;
            }
        }
        public string Currencies
        {
            set
            {
                _Currencies = value;
                // Same lookup against OA_Currencies by its Currency column, with the same blank
                // and no-match rules as Unit.
                _OA_CurrenciesID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_CurrenciesID", "OA_Currencies", "[Currency]=N'" + value.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                if (_OA_CurrenciesID == 0 && value.Trim() != "")
                {
                    ActiveDatabase.ErrorAdd( 51190, "", RecordVisualizer() + "[Currency]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "Currencies", "DORVOTRO_Accounting");
                    return;
                }
            }
            get
            {
                return _Currencies;
            }
        }
        public int OA_StockUnitsID
        {
            set
            {
                _OA_StockUnitsID = value;
                // Reverse lookup: fetches the unit text for the ID. An ID of 0 is accepted without
                // an error, while a nonzero ID with no matching row logs one and leaves _Unit
                // empty.
                _Unit = MyDORVOTRO_Tools.GetValue("Unit", "OA_StockUnits", "[OA_StockUnitsID]=" + value.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (_Unit == "" && value != 0)
                {
                    ActiveDatabase.ErrorAdd( 51190, "", RecordVisualizer() + "[OA_StockUnitsID]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting");
                    return;
                }
            }
            get
            {
                return _OA_StockUnitsID;
            }
        }
        public int OA_CurrenciesID
        {
            set
            {
                _OA_CurrenciesID = value;
                // ClearPublicVariables also goes through this setter with 0, so even clearing the
                // record issues a currency query.
                _Currencies = MyDORVOTRO_Tools.GetValue("Currency", "OA_Currencies", "[OA_CurrenciesID]=" + value.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (_Currencies == "" && value != 0)
                {
                    ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[OA_CurrenciesID]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "OA_CurrenciesID", "DORVOTRO_Accounting");
                    return;
                }
            }
            get
            {
                return _OA_CurrenciesID;
            }
        }
        /// <summary>
        /// Read-only to callers. It is loaded from the view, but SetProperties always writes
        /// Service.
        /// </summary>
        ItemTypeENUM _ItemType;

        public int OA_ItemGroupID
        {
            set
            {
                _OA_ItemGroupID = value;
                // Reverse lookup of the group name for the ID, using the same error rule as
                // OA_StockUnitsID.
                _ItemGroup = MyDORVOTRO_Tools.GetValue("Name", "OA_ItemGroup", "[OA_ItemGroupID]=N'" + value + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (_ItemGroup == "" && value != 0)
                {
                    ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[OA_ItemGroupID]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting");
                    return;
                }
            }
            get
            {
                return _OA_ItemGroupID;
            }
        }

        public string ItemGroup
        {
            set
            {
                _ItemGroup = value;
                // Finds the group ID by name in OA_ItemGroup, with the same blank and no-match
                // rules as Unit.
                _OA_ItemGroupID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_ItemGroupID", "OA_ItemGroup", "[Name]=N'" + value.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
                if (_OA_ItemGroupID == 0 && value.Trim() != "")
                {
                    ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[ItemGroup]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting");
                    return;
                }
            }
            get
            {
                return _ItemGroup;
            }
        }

       
        /// <summary>
        /// Query description and result table for the list methods, each a one-element array, kept
        /// apart from the record arrays.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private DataTable[] WorkingDataTableForList;
        /// <summary>
        /// Passed by reference to ReadDataFromDatabase on each list read, so whatever adapter it
        /// assigns stays in this instance between refreshes.
        /// </summary>
        private SqlDataAdapter DBSqlDataAdapter;
        private SqlCeDataAdapter DBCeSqlCeDataAdapter;

        /// <summary>
        /// Returns a fresh table filled by ListFillData and drops its success flag. A failed read
        /// still returns a table, either the fallback read or an empty new one.
        /// </summary>
        public DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            DataTable ListDataTable = new DataTable();
            ListFillData(pActiveDataBase, ref ListDataTable, SELECT_TOP_RecordsCount, Filter_String, SORT_String); 
            return ListDataTable;
        }
        /// <summary>
        /// Sets up a list read of ViewName and then performs it. The filter stored here is replaced
        /// in ListRefresh, so this must run before any ListRefresh call, which relies on the array
        /// and ActiveDatabase set here.
        /// </summary>
        public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            ActiveDatabase = pActiveDataBase;
            MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableForList = new DataTable[1];
            MySaveDataToDatabaseForList[ +0].TableName = ViewName;
            MySaveDataToDatabaseForList[ +0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[ +0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
            MySaveDataToDatabaseForList[ +0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[ +0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
            return ListRefresh(ref ListDataTable, Filter_String, SORT_String);
        }
        /// <summary>
        /// Re-reads the list with a new filter and sort. It can be called repeatedly once
        /// ListFillData has run.
        /// </summary>
        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String)
        {
            MySaveDataToDatabaseForList[ +0].ORDERBY_String = SORT_String;
            // Without read permission the WHERE becomes 1=2, which matches no row, so the caller
            // gets an empty table rather than an error.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                MySaveDataToDatabaseForList[ +0].WHERE_String = "1=2";
            }
            else
            {
                // The item-type clause is always appended. For example, "[Code] LIKE '1%'" becomes
                // "[Code] LIKE '1%' AND  [Item type]= 2", and an empty filter becomes " [Item
                // type]= 2".
                if (Filter_String.Trim() != "")
                {
                    Filter_String += " AND ";
                }
                Filter_String += " [Item type]= 2";

                // The combined filter goes through GetViewPermission, and its result becomes the
                // WHERE string.
                MySaveDataToDatabaseForList[ +0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String, -1);
            }
            // On failure the error is logged, then a second read with 1=2 and no ORDER BY tries to
            // hand back an empty result table. The method still returns false.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd( MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting");
                MySaveDataToDatabaseForList[ +0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[ +0].ORDERBY_String = "";
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                try
                {
                    ListDataTable = WorkingDataTableForList[ +0];
                }
                catch{}
                return false;
            }
            ListDataTable = WorkingDataTableForList[ +0];
            return true;
        }
        /// <summary>
        /// Refreshes a single row of an already filled list table by ID. It uses the ActiveDatabase
        /// parameter's connections and transactions, not the field of the same name.
        /// </summary>
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }

        /// <summary>
        /// Record arrays: element 0 is the editable OA_Items row and element 1 the read-only view
        /// row. PrepareNewProperties adds two more read-only lookups.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        private DataTable[] WorkingDataTable;
        /// <summary>
        /// Set by DB_BeginTransaction and handed to the matching rollback or commit in the same
        /// method.
        /// </summary>
        private bool IsExternalDBTransaction;

        /// <summary>
        /// Editable OA_Items row that SetProperties writes and the save stores.
        /// </summary>
        DataTable DataTable_ = new DataTable();
        /// <summary>
        /// View row that the loaded display values come from. It is never written back.
        /// </summary>
        DataTable DataView_ = new DataTable();
        DataTable DataTableForCheckProps = new DataTable();

        /// <summary>
        /// Names used to build every query in this class. They are public fields, so changing them
        /// redirects all reads and saves.
        /// </summary>
        public string ViewName = "ViewOA_Service";
        public string TableName = "OA_Items";
        public string IDFieldName = "OA_ItemsID";

        Tools MyTools = new Tools();

        public Service()
        {
        }

        /// <summary>
        /// Loads the record with ID pID for editing. It returns false when the record can't be read
        /// or no view row exists.
        /// </summary>
        public bool Get(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update);
        }
        /// <summary>
        /// Same as Get.
        /// </summary>
        public bool GetByID(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update);
        }
        private bool GetProperties(ActionTypeENUM pUpdateAction)
        {
            // UpdateAction is set before ClearPublicVariables, which zeroes _ID only for add-new.
            // That order keeps the requested ID for update and delete.
            UpdateAction = pUpdateAction;
            ClearPublicVariables();
            // Missing read permission returns false without an error entry and leaves the values
            // cleared.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                return false;
            }
            // Element 0 reads the editable table row, with ViewName used for its permission check.
            // Element 1 reads the same ID from the view, flagged not for update, to get display
            // columns such as Unit, Currency and Group.
            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[2];
            WorkingDataTable = new DataTable[2];
            MySaveDataToDatabase[ +0].TableName = TableName;
            MySaveDataToDatabase[ +0].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[ +0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            MySaveDataToDatabase[ +0].ViewForPermission = ViewName;
            MySaveDataToDatabase[ +1].TableName = ViewName;
            MySaveDataToDatabase[ +1].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[ +1].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            MySaveDataToDatabase[ +1].TableIsNotForUpdate = true;
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd( MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                return false;
            }
            DataTable_ = WorkingDataTable[ +0];
            DataView_ = WorkingDataTable[ +1];
            // An ID with no matching view row returns false without an error entry.
            if (DataView_.Rows.Count == 0)
            {
                return false;
            }
            // Backing fields are assigned directly, so the setters' lookup queries and error
            // logging don't run. Code goes through its property, which only strips line breaks.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataView_.Rows[ +0][IDFieldName].ToString().Trim());
            Code = DataView_.Rows[ +0]["Code"].ToString();
            Name = DataView_.Rows[ +0]["Name"].ToString().Trim();
            _OA_AccountsID = MyDORVOTRO_Tools.GetIntValue(DataView_.Rows[ +0]["OA_AccountsID"].ToString().Trim());
            _ExpenseAccountForServicePurchase = DataView_.Rows[ +0]["Expense account for service purchase"].ToString().Trim();
            _ItemType = (ItemTypeENUM)(MyDORVOTRO_Tools.GetIntValue(DataView_.Rows[ +0]["Item type"].ToString()));
            _ItemGroup = DataView_.Rows[ +0]["Group"].ToString().Trim();
            _OA_ItemGroupID = MyDORVOTRO_Tools.GetIntValue(DataView_.Rows[ +0]["OA_ItemGroupID"].ToString().Trim());
            Comment = DataView_.Rows[ +0]["Comment"].ToString().Trim();
            _Unit = DataView_.Rows[ +0]["Unit"].ToString().Trim();
            _OA_StockUnitsID = MyDORVOTRO_Tools.GetIntValue(DataView_.Rows[ +0]["OA_StockUnitsID"].ToString().Trim());
            SalePrice = MyDORVOTRO_Tools.GetDoubleValue(DataView_.Rows[ +0]["Sale price"].ToString().Trim(),8);
            _OA_CurrenciesID = MyDORVOTRO_Tools.GetIntValue(DataView_.Rows[ +0]["OA_CurrenciesID"].ToString().Trim());
            _Currencies = MyDORVOTRO_Tools.GetStringValue(DataView_.Rows[ +0]["Currency"].ToString());
            VATType = (VATTypeItemENUM)(MyDORVOTRO_Tools.GetIntValue(DataView_.Rows[ +0]["VAT type"].ToString()));
            // CloseDate is read from the table row, not the view. DBNull.ToString() is empty, so a
            // NULL date sets IsCloseDateNULL and leaves CloseDate at DateTime.MinValue.
            if (string.IsNullOrEmpty(DataTable_.Rows[ +0]["CloseDate"].ToString()))
            {
                IsCloseDateNULL = true;
                CloseDate = new DateTime();
            }
            else
            {
                IsCloseDateNULL = false;
                CloseDate = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)DataTable_.Rows[ +0]["CloseDate"], true);
            }
            return true;
        }

        /// <summary>
        /// Prepares an unsaved new record with default values. Update must be called afterwards to
        /// store it.
        /// </summary>
        public bool AddNew(DataBase pActiveDataBase)
        {
            ActiveDatabase = pActiveDataBase;
            return PrepareNewProperties(true);
        }
    
        /// <summary>
        /// Loads pID, then clears the ID and switches to add-new, so the next Update runs the
        /// add-new action with ID 0 and the loaded values. DataTable_ and the read arrays still
        /// come from the loaded record.
        /// </summary>
        public bool Duplicate(DataBase pActiveDataBase, int pID)
        {
            ActiveDatabase = pActiveDataBase;
            _ID = pID;
            if (!GetProperties(ActionTypeENUM.ActionType_Update))
            {
                return false;
            }
            _ID = 0;
            UpdateAction = ActionTypeENUM.ActionType_Addnew;
            return true;
        }
        
       
        

        /// <summary>
        /// Resets the record values to their defaults. It needs ActiveDatabase because
        /// OA_CurrenciesID is cleared through its querying setter.
        /// </summary>
        private void ClearPublicVariables()
        {
            // Only add-new zeroes the ID. GetProperties relies on this to keep the ID it is about
            // to read.
            if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
            {
                _ID = 0;
            }
            Code = "";
            Name = "";
            _ItemType = ItemTypeENUM.Service;
            Comment = "";
            _Unit = "";
            _OA_StockUnitsID = 0;
            SalePrice = 0;
            OA_CurrenciesID = 0;
            _ItemGroup = "";
            _OA_ItemGroupID = 0;
            _OA_AccountsID = 0;
            _ExpenseAccountForServicePurchase = "";
            IsCloseDateNULL = true;
            CloseDate = new DateTime();
            VATType = VATTypeItemENUM.Standard;
        }

        /// <summary>
        /// Reads four results in one call: the OA_Items query with ID 0, the view row for _ID (0
        /// after clearing), the current maximum ID, and the stock unit with the lowest ID, which
        /// serves as the default unit.
        /// </summary>
        private bool PrepareNewProperties(bool GetByID)
        {
            UpdateAction = ActionTypeENUM.ActionType_Addnew;
            ClearPublicVariables();
            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[4];
            WorkingDataTable = new DataTable[4];
            MySaveDataToDatabase[ +0].TableName = TableName;
            MySaveDataToDatabase[ +0].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[ +0].WHERE_String = "WHERE " + IDFieldName + " = 0";
            MySaveDataToDatabase[ +0].ViewForPermission = ViewName;
            MySaveDataToDatabase[ +1].TableName = ViewName;
            MySaveDataToDatabase[ +1].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[ +1].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            MySaveDataToDatabase[ +1].TableIsNotForUpdate = true;
            MySaveDataToDatabase[ +2].TableName = TableName;
            MySaveDataToDatabase[ +2].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[ +2].SQL_SELECT_String = "SELECT MAX(" + IDFieldName + ") FROM " + TableName;
            MySaveDataToDatabase[ +2].TableIsNotForUpdate = true;
            MySaveDataToDatabase[ +3].TableName = "OA_StockUnits";
            MySaveDataToDatabase[ +3].ID_FieldName = "OA_StockUnitsID";
            MySaveDataToDatabase[ +3].SQL_SELECT_String = "SELECT TOP (1) [OA_StockUnitsID],[Unit] FROM [OA_StockUnits] ORDER BY [OA_StockUnitsID]";
            MySaveDataToDatabase[ +3].TableIsNotForUpdate = true;
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(0, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd( MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting");
                return false;
            }
            DataTable_ = WorkingDataTable[ +0];
            DataView_ = WorkingDataTable[ +1];
            // The default Code is the maximum OA_ItemsID plus one as text, e.g. a maximum of 41
            // gives "42". With no row returned it stays "1".
            Code = "1";
            if (WorkingDataTable[ +2].Rows.Count > 0)
            {
                Code = (MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[ +2].Rows[ +0][ +0].ToString()) + 1).ToString();
            }
            // When OA_StockUnits has rows, the one with the lowest ID becomes the default unit.
            // Otherwise the unit stays empty with ID 0.
            if (WorkingDataTable[ +3].Rows.Count > 0)
            {
                _Unit = WorkingDataTable[ +3].Rows[ +0]["Unit"].ToString().Trim();
                _OA_StockUnitsID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[ +3].Rows[ +0]["OA_StockUnitsID"].ToString().Trim());
            }
            return true;
        }

        /// <summary>
        /// Copies the public values into the first row of DataTable_ before saving. ID values of 0
        /// are stored as DBNull.
        /// </summary>
        bool SetProperties()
        {
            // With no row to write into, logs an error and makes Update return false.
            if (DataTable_.Rows.Count == 0)
            {
                ActiveDatabase.ErrorAdd( 51146, "", RecordVisualizer(), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                return false;
            }
            DataTable_.Rows[ +0]["Code"] = Code;
            DataTable_.Rows[ +0]["Name"] = Name;
            // The item type is always written as Service, whatever _ItemType holds.
            DataTable_.Rows[ +0]["ItemType"] = (ItemTypeENUM.Service);
            DataTable_.Rows[ +0]["Comment"] = Comment;
            // Compares the stored unit with the new one before overwriting it and keeps the old ID
            // for Update. For example, stored 3 and new 5 set PrevOA_StockUnitsID to 3 and raise
            // the flag.
            if (MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[ +0]["OA_StockUnitsID"].ToString()) != _OA_StockUnitsID)
            {
                PrevOA_StockUnitsID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[ +0]["OA_StockUnitsID"].ToString());
                OA_StockUnitsIDChanged = true;
            }
            if (_OA_StockUnitsID != 0)
            {
                DataTable_.Rows[ +0]["OA_StockUnitsID"] = _OA_StockUnitsID;
            }
            else
            {
                DataTable_.Rows[ +0]["OA_StockUnitsID"] = DBNull.Value;
            }
            if (_OA_AccountsID == 0)
            {
                DataTable_.Rows[ +0]["OA_AccountsID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[ +0]["OA_AccountsID"] = _OA_AccountsID;
            }
            if (_OA_CurrenciesID == 0)
            {
                DataTable_.Rows[ +0]["OA_CurrenciesID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[ +0]["OA_CurrenciesID"] = _OA_CurrenciesID;
            }
            DataTable_.Rows[ +0]["SalePrice"] = SalePrice;
            if (_OA_ItemGroupID != 0)
            {
                DataTable_.Rows[ +0]["OA_ItemGroupID"] = _OA_ItemGroupID;
            }
            else
            {
                DataTable_.Rows[ +0]["OA_ItemGroupID"] = DBNull.Value;
            }
            if (IsCloseDateNULL)
            {
                DataTable_.Rows[ +0]["CloseDate"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[ +0]["CloseDate"] = CloseDate;
            }
            DataTable_.Rows[ +0]["VATType"] = VATType;
            return true;
        }

        /// <summary>
        /// Set by SetProperties when the unit ID differs from the stored row, and read by Update
        /// after the save.
        /// </summary>
        private bool OA_StockUnitsIDChanged;
        private int PrevOA_StockUnitsID;
        /// <summary>
        /// Saves the current values in this order: write them into the row, check the action
        /// permission against that row, validate, then save inside a transaction. Each failure
        /// returns false, and once the transaction has started it is rolled back.
        /// </summary>
        public bool Update()
        {
            if (!SetProperties())
            {
                return false;
            }
            // The permission check runs after SetProperties so it sees the row with the new
            // values.
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }
            if (!CheckProperties(UpdateAction))
            {
                return false;
            }
            // From here on, every exit either rolls back or commits through the same transaction
            // fields of ActiveDatabase.
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            ActiveDatabase.SetViewPermissionForStruct((int)UpdateAction, MySaveDataToDatabase);
            bool Res = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase((int)UpdateAction, ref _ID, -1, "Comment", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);
            if (!Res)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd( MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "Update", "DORVOTRO_Administrate");
                return false;
            }
            // Runs only for an existing record whose unit changed. Within the same transaction,
            // entries on accounts linked to this item that still use the previous unit get the new
            // one. For example, item 12 changing unit 3 to 5 moves its accounts' unit-3 entries to
            // 5. A failure here also rolls back the record save.
            if (UpdateAction == ActionTypeENUM.ActionType_Update && OA_StockUnitsIDChanged)
            {
                if (!MyDORVOTRO_Tools.RunSQLCommand("UPDATE [OA_Entries] SET [OA_StockUnitsID] =" + _OA_StockUnitsID.ToString() + " WHERE [OA_AccountsID] IN (SELECT [OA_AccountsID] FROM [OA_Accounts] WHERE [OA_ItemsID]=" + _ID.ToString() + ") AND [OA_StockUnitsID]=" + PrevOA_StockUnitsID.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.OA_UsersID, GetType().Name, "OA_Entries"))
                {
                    MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                    ActiveDatabase.ErrorAdd( MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "Update", "DORVOTRO_Administrate");
                    return false;
                }
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            // The ID is read back from the saved row rather than kept from before the save.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[ +0][IDFieldName].ToString());
            return true;
        }
        
        /// <summary>
        /// Loads the record with the delete action, so a missing or unreadable record returns false
        /// before anything is removed.
        /// </summary>
        public bool Delete(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            if (!GetProperties(ActionTypeENUM.ActionType_Delete))
            {
                return false;
            }
            return RealDelete();
        }

        /// <summary>
        /// Checks delete permission against the loaded row, then deletes inside a transaction,
        /// rolling back and logging the error on failure.
        /// </summary>
        private bool RealDelete()
        {
            UpdateAction = ActionTypeENUM.ActionType_Delete;
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            ActiveDatabase.SetViewPermissionForStruct((int)UpdateAction, MySaveDataToDatabase);
            bool Res = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase((int)UpdateAction, ref _ID, -1, "Code", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);
            if (!Res)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd( MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "RealDelete", "DORVOTRO_Administrate");
                return false;
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            return true;
        }

        /// <summary>
        /// Prefix for error texts that identifies the record. For example, ID 12 and Code 42 give
        /// "OA_ItemsID=12 &lt;T&gt;Code&lt;/T&gt;=42" followed by a newline.
        /// </summary>
        string RecordVisualizer()
        {
            return IDFieldName + "=" + _ID.ToString() + " <T>Code</T>=" + Code + "\n";
        }

        /// <summary>
        /// Validates before saving and logs a permission-type error for each refusal.
        /// </summary>
        bool CheckProperties(ActionTypeENUM UpdateAction)
        {
            // Evaluation copies count every OA_Items row, whatever its item type. Adding is
            // refused once 30 exist, but updating only above 30, so with exactly 30 rows an edit
            // passes and a new record does not. Delete skips the count.
            if (ActiveDatabase.EvaluationCopy && UpdateAction != ActionTypeENUM.ActionType_Delete)
            {
                string CountOA_Items = MyDORVOTRO_Tools.GetValue("SELECT COUNT(*) FROM OA_Items", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if ((UpdateAction == ActionTypeENUM.ActionType_Addnew & MyDORVOTRO_Tools.GetIntValue(CountOA_Items) >= 30) || (UpdateAction == ActionTypeENUM.ActionType_Update & MyDORVOTRO_Tools.GetIntValue(CountOA_Items) > 30))
                {
                    ActiveDatabase.ErrorAdd(51205, "", "<T>You have reached the maximum number of items allowed.</T> (30)", "", ErrorTypeENUM.ErrorType_Permission, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting");
                    return false;
                }
            }
            // VATType must lie between Standard and Untaxed by integer value. Any number cast into
            // the enum elsewhere, such as from the VAT type column, is caught here.
            if (((int)VATType) < (int)VATTypeItemENUM.Standard || ((int)VATType) > (int)VATTypeItemENUM.Untaxed)
            {
                ActiveDatabase.ErrorAdd( 51218, "", "VATType=" + ((int)VATType).ToString() + ". <T>Valid values</T>: <T>Standard</T> = 0, <T>ZeroRate</T> = 1, <T>Untaxed</T> = 2", "", ErrorTypeENUM.ErrorType_Permission, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting");
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Read-only. It changes only through loading, duplicating, clearing for add-new and
        /// saving.
        /// </summary>
        public int ID
        {
            get
            {
                return _ID;
            }
        }
        public ItemTypeENUM ItemType
        {
            get
            {
                return _ItemType;
            }
        }
        public string ExpenseAccountForServicePurchase
        {
            set
            {
                _ExpenseAccountForServicePurchase = value;
                // Finds the account ID by its Account text, with the same blank and no-match rules
                // as Unit.
                _OA_AccountsID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_AccountsID", "OA_Accounts", "[Account]=N'" + value.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
                if (_OA_AccountsID == 0 && value.Trim() != "")
                {
                    ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[ExpenseAccountForServicePurchase]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting");
                    return;
                }
            }
            get
            {
                return _ExpenseAccountForServicePurchase;
            }
        }

        public int OA_AccountsID
        {
            set
            {
                _OA_AccountsID = value;
                // Reverse lookup of the account text for the ID. An ID of 0 gives no error, while
                // a nonzero ID with no match logs one.
                _ExpenseAccountForServicePurchase = MyDORVOTRO_Tools.GetValue("Account", "OA_Accounts", "[OA_AccountsID]=N'" + value + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (_ExpenseAccountForServicePurchase == "" && value != 0)
                {
                    ActiveDatabase.ErrorAdd( 51190, "", RecordVisualizer() + "[OA_AccountsID]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting");
                    return;
                }
            }
            get
            {
                return _OA_AccountsID;
            }
        }
     
    }
    
    
}
