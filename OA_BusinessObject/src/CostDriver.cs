/*
 * Provides load, list, save and delete operations for cost-driver records and their product rows,
 * over either a SQL Server or a SQL Server Compact connection taken from the DataBase passed in.
 * Lists go through ListFillData, then ListRefresh, which wraps the filter with view permissions
 * and can also pull the matching product rows into ListDataSet. Get, GetByID, AddNew and Delete
 * set ActiveDatabase and build the three-entry read/save arrays in GetProperties; Update and
 * RealDelete reuse those arrays, so one of them must run first. Edits to CostDriverProductsView
 * fire handlers that fill dependent columns and number new rows. Before saving,
 * Fill_CostDriverProductsDataTable merges the view into the updatable product table.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Reflection;
using GalmeBex;

namespace OA_BusinessObject
{
    /// <summary>
    /// Exposes the class to COM clients. One instance keeps the state of a single loaded record,
    /// from Get or AddNew through Update, so calls on an instance share its fields.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class CostDriver
    {
        //************************************************************* OBJECT INITIALIZATION ******************************************

        // ---------------------------------------------------------------------
        public string ViewName = "ViewOA_CostDriver";
        /// <summary>
        /// Writable table. GetProperties reads the record from it, and IsTableReadable and
        /// IsActionEnable check it together with ViewName.
        /// </summary>
        public string TableName = "OA_CostDriver";
        /// <summary>
        /// Key column used in every WHERE clause built here. It is also the foreign-key column
        /// filtered on in OA_CostDriverProducts and ViewOA_CostDriverProducts.
        /// </summary>
        public string IDFieldName = "OA_CostDriverID";

        /// <summary>
        /// Shared helper. After a failed call, its ErrorNumber, ErrorDescription and ErrorCommand
        /// are read for the log, so the error must be read from the same instance that made the
        /// call.
        /// </summary>
        private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
        /// <summary>
        /// Set by every public entry point that takes a DataBase. ListRefresh, Update, the
        /// OA_ItemsID setter and the row-event handlers all use it, so they rely on an earlier call
        /// having set it.
        /// </summary>
        DataBase ActiveDatabase;

        /// <summary>
        /// Holds the single cost-driver row loaded by GetProperties. SetProperties writes into
        /// Rows[0], so Update needs a row to be present here.
        /// </summary>
        private System.Data.DataTable DataTable_ = new DataTable();
        /// <summary>
        /// Display rows read from ViewOA_CostDriverProducts as a non-updated entry. Edits made here
        /// reach the database only after Fill_CostDriverProductsDataTable copies them into
        /// CostDriverProductsDataTable.
        /// </summary>
        public System.Data.DataTable CostDriverProductsView = new DataTable();
        /// <summary>
        /// Rows of OA_CostDriverProducts, saved as entry 1 of MySaveDataToDatabase.
        /// </summary>
        public System.Data.DataTable CostDriverProductsDataTable = new DataTable();

        /// <summary>
        /// Set by GetProperties and RealDelete, and passed as an int to the read, permission and
        /// save helpers.
        /// </summary>
        public ActionTypeENUM UpdateAction;

        /// <summary>
        /// Created once, with three entries, on the first GetProperties call and reused afterwards:
        /// 0 is the main table, 1 the product table, 2 the read-only product view. WorkingDataTable
        /// receives the read tables at the same indexes.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        private DataTable[] WorkingDataTable;
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MeasureMySaveDataToDatabaseForList;
        private DataTable[] MeasureWorkingDataTableForList;
        /// <summary>
        /// Filled by reference in DB_BeginTransaction and handed back to the matching commit or
        /// rollback call, so those act according to how the transaction was begun.
        /// </summary>
        private bool IsExternalDBTransaction;
        /// <summary>
        /// Re-entrancy flag for OnColumnChanging. The Set helpers raise it before writing other
        /// columns of the same row, so the ColumnChanging events those writes trigger return at
        /// once.
        /// </summary>
        private bool SecondSetValue;

        //=== CLASS Public Variables  start =============================
        private ItemTypeENUM _ItemType;
        /// <summary>
        /// 0 marks a new record (AddNew). SaveOneToManyDataToDatabase receives it by reference, and
        /// Update rereads it from the saved row after commit.
        /// </summary>
        private int _ID;
        public int ID
        {
            get { return _ID; }
        }

        /// <summary>
        /// Set only by the OA_ItemsID setter, and only after the item is found, or directly by
        /// GetProperties. The direct path skips the lookup, so Code and Name stay empty after a
        /// load.
        /// </summary>
        private int _OA_ItemsID;
        private string _Unit;

        /// <summary>
        /// Filled only by the OA_ItemsID setter, from OA_Items.Code. It is cleared whenever the
        /// setter or ClearPublicVariables runs.
        /// </summary>
        private string _Code;
        public string Code
        {
            get { return _Code; }
        }

        private string _Name;
        /// <summary>
        /// Read-only name of the linked item. It has the same lifetime as Code.
        /// </summary>
        public string Name
        {
            get { return _Name; }
        }

        /// <summary>
        /// Copied from the loaded row on an Update load, and written back by SetProperties before
        /// saving.
        /// </summary>
        public string Description;

        //=== CLASS Public Variables  end   =============================

        // ---------------------------------------------------------------------
        /// <summary>
        ///	Returns DataTable.
        /// </summary>
        /// <param name="pActiveDataBase">Database which we use.</param>
        /// <param name="SELECT_TOP_RecordsCount">It specify the number of rows returned in a result set.
        /// If it equals 0 then TOP not mentioned</param>
        /// <param name="Filter_String">The string value for filter; A WHERE-KEYWORD is needed in the clause, 
        /// if it is not key to sort the FilterString</param>
        /// <param name="SORT_String">The string value can to sort data in table; 
        /// An ORDER-BY-KEYWORD is needed in the clause, if it is 
        /// not key to sort the FilterString</param>
        /// <returns>Returns DataTable.</returns>
        public System.Data.DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            // Reads only the main view, because GetRelatedTableInfo is left false. The boolean
            // from ListFillData is dropped, and whatever ListRefresh left in the table is
            // returned.
            DataTable ListDataTable = new DataTable();
            ListFillData(pActiveDataBase, ref ListDataTable, SELECT_TOP_RecordsCount, Filter_String, SORT_String);
            return ListDataTable;
        }

        //**************** LIST  start    **************************************

        public DataSet ListDataSet;

        /// <summary>
        /// One entry, or two with product rows, as sized by ListFillData. ListRefresh rewrites the
        /// WHERE and ORDER BY values on every call, but the size stays as ListFillData fixed it.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private DataTable[] WorkingDataTableForList;
        /// <summary>
        /// Adapters passed by reference to ReadDataFromDatabase and kept between refreshes of the
        /// same instance.
        /// </summary>
        private SqlCeDataAdapter DBCeSqlCeDataAdapter;
        private SqlDataAdapter DBSqlDataAdapter;

        // ---------------------------------------------------------------------
        /// <summary>
        /// Fills DataTable.
        /// </summary>
        /// <param name="pActiveDataBase">Database which we use.</param>
        /// <param name="ListDataTable">A DataTable object which will be retrieved.</param>
        /// <param name="SELECT_TOP_RecordsCount">It specify the number of rows returned in a result set.
        /// If it equals 0 then TOP not mentioned</param>
        /// <param name="Filter_String">The string value for filter; A WHERE-KEYWORD is needed in the clause, 
        /// if it is not key to sort the FilterString</param>
        /// <param name="SORT_String">The string value can to sort data in table; 
        /// An ORDER-BY-KEYWORD is needed in the clause, if it is 
        /// not key to sort the FilterString</param>
        /// <param name="GetRelatedTableInfo">It is an object which include additional fields.</param>
        /// <returns>Returns true if filled.</returns>
        public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable,
                                     int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "", bool GetRelatedTableInfo = false)
        {
            // Stored so that later ListRefresh calls on this instance reuse the same database.
            ActiveDatabase = pActiveDataBase;

            // The array size must match the GetRelatedTableInfo value later given to ListRefresh.
            // ListRefresh writes index 1 when that value is true, which needs the two-entry array
            // built here.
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
            // ListRefresh replaces this with the permission-wrapped filter, so this value stands
            // only until then.
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            // 0 means no TOP limit, per the parameter description.
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

            if (GetRelatedTableInfo)
            {
                MySaveDataToDatabaseForList[1].TableName = "ViewOA_CostDriverProducts";
                MySaveDataToDatabaseForList[1].ID_FieldName = "OA_CostDriverProductsID";
                // Marks the product entry as read-only for the helper.
                MySaveDataToDatabaseForList[1].TableIsNotForUpdate = true;
            }

            return ListRefresh(ref ListDataTable, Filter_String, SORT_String, GetRelatedTableInfo);
        }

        // ---------------------------------------------------------------------
        /// <summary>
        /// Filters the list
        /// </summary>
        /// <param name="ListDataTable">A DataTable object which will be retrieved.</param>
        /// <param name="Filter_String">The string value for filter; A WHERE-KEYWORD is needed in the clause, 
        /// if it is not key to sort the FilterString</param>
        /// <param name="SORT_String">The string value can to sort data in table; 
        /// An ORDER-BY-KEYWORD is needed in the clause, if it is 
        /// not key to sort the FilterString</param>
        /// <param name="GetRelatedTableInfo">It is an object which include additional fields.</param>
        /// <returns>Returns true if filled.</returns>
        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String,
                                    bool GetRelatedTableInfo = false)
        {
            // The sort applies only to entry 0. The product entry gets its own ORDER BY further
            // down.
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;

            // Without read rights, the condition 1=2 matches no row, so the list comes back empty
            // instead of failing.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }
            else
            {
                // The caller's filter is combined with the user's view restrictions, and the
                // result also feeds the product subquery below.
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String);
            }

            if (GetRelatedTableInfo)
            {
                // SQL Server Compact has no views. The view body is therefore read from OA_Views
                // by name and inlined as a derived table aliased to the view name.
                if (ActiveDatabase.isDBCompactEdition)
                {
                    string ViewString = MyDORVOTRO_Tools.GetValue("[ViewDeclaration]", "[OA_Views]", " [ViewName] =N'" + ViewName + "'",
                                                              ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);

                    // With the defaults this yields "WHERE OA_CostDriverID IN (SELECT
                    // OA_CostDriverID FROM (<declaration>) AS ViewOA_CostDriver <glued filter>)",
                    // so product rows follow exactly the same filter as the list.
                    MySaveDataToDatabaseForList[1].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM (" + ViewString + ") AS "
                                                                    + ViewName + " " + MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String) + ")";
                }
                else
                {
                    MySaveDataToDatabaseForList[1].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM " + ViewName + " "
                                                                + MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String) + ")";
                }

                // Orders the product rows by cost-driver key, so rows of one driver come out
                // together.
                MySaveDataToDatabaseForList[1].ORDERBY_String = MyDORVOTRO_Tools.GlueORDERBY(IDFieldName);
            }

            // List reads pass -1 as the action instead of an ActionTypeENUM value.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList,
                                                                         ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans,
                                                                         ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans,
                                                                         ActiveDatabase.CommandTimeout))
            {
                // Logs the failure with a message taken from StringLibrary in the current UI
                // language.
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, StringLibrary.LibraryString[17, Convert.ToInt16(ActiveDatabase.CurrentUILanguage)],
                                                                  MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                                                                  Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                                                                  this.GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, "DORVOTRO_Accounting");

                // A second read with 1=2 and no sort gives the caller a table with no rows. Its
                // own result is not checked.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList,
                                                                  ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans,
                                                                  ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans,
                                                                  ActiveDatabase.CommandTimeout);

                // Any exception from the assignment is swallowed, and the method still reports
                // false.
                try
                {
                    ListDataTable = WorkingDataTableForList[0];
                }
                catch
                {
                }

                return false;
            }

            // The working table is assigned by reference, not copied.
            ListDataTable = WorkingDataTableForList[0];
            // Product rows are only put into ListDataSet when they were requested, since only then
            // does the array hold a second table.
            if (GetRelatedTableInfo) fillAdditionalFields(ref ListDataTable);

            return true;
        }

        // ---------------------------------------------------------------------
        /// <summary>
        /// Fills additional field of the list
        /// </summary>
        /// <param name="ListDataTable">A DataTable object which will be retrieved.</param>
        private void fillAdditionalFields(ref DataTable ListDataTable)
        {
            // Fill additional fields of the List
            ListDataSet = new DataSet();
            // A DataSet refuses two tables with the same name, so both tables get distinct names
            // first.
            WorkingDataTableForList[0].TableName = "CostDriver";
            WorkingDataTableForList[1].TableName = "CostDriverProducts";

            // Copies give ListDataSet its own tables, separate from the working tables that the
            // next refresh reads into.
            ListDataSet.Tables.Add(WorkingDataTableForList[0].Copy());
            ListDataSet.Tables.Add(WorkingDataTableForList[1].Copy());
        }

        //**************** LIST  end      **************************************

        // **************************************************************
        /// <summary>
        /// Synchronizes lists, refresh one record.
        /// </summary>
        /// <param name="ActiveDatabase">Database which we use.</param>
        /// <param name="ListDataTable">A DataTable object which will be retrieved.</param>
        /// <param name="ViewName">A NAME column</param>
        /// <param name="ID_FieldName">A NUMBER column</param>
        /// <param name="ID_Values">ID value</param>
        /// <returns>It returns a void. </returns>
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {
            // Hands the refresh of one row of ListDataTable to SynchronizeDataTableOneRecord. It
            // passes the class's IDFieldName and the connections and transactions of the given
            // database. The ActiveDatabase parameter hides the field of the same name here.
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values,
                                                   ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                                                   ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }

        //**************** GET FUNCTIONS start ************************

        // ---------------------------------------------------------------------
        /// <summary>
        /// Gets the instance by ID
        /// </summary>
        /// <param name="pID">ID value</param>
        /// <param name="pActiveDataBase">Database which we use.</param>
        /// <returns>Returns true if exists.</returns>
        public bool Get(int pID, DataBase pActiveDataBase)
        {
            // Same behaviour as GetByID: it loads the record with its fields filled in.
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            // The Update action is what makes GetProperties copy the row values into the fields.
            return GetProperties(ActionTypeENUM.ActionType_Update);
        }

        // ---------------------------------------------------------------------
        /// <summary>
        /// Gets the instance by ID
        /// </summary>
        /// <param name="pID">ID value</param>
        /// <param name="pActiveDataBase">Database which we use.</param>
        /// <returns>Returns true if exists.</returns>
        public bool GetByID(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update);
        }        

        // ---------------------------------------------------------------------
        /// <summary>
        /// Gets the instance by ID
        /// </summary>
        /// <param name="pUpdateAction">ActionType_Edit OR ActionType_NewEntry OR ActionType_Delete</param>
        /// <returns>Returns true if exists.</returns>
        private bool GetProperties(ActionTypeENUM pUpdateAction)
        {
            // Fields are cleared first, so any early return leaves a blank object rather than
            // values from a previous record.
            UpdateAction = pUpdateAction;
            ClearPublicVariables();    

            // Returns false without logging an error when the user cannot read the table.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                return false;
            }

            // The arrays are built once per instance. The struct fields below are rewritten on
            // each call, so a later Get on the same instance rebuilds every WHERE clause with the
            // new _ID.
            if (MySaveDataToDatabase == null)
            {
                MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[3];
                WorkingDataTable = new DataTable[3];
            }

            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            // For _ID 15 this gives "WHERE OA_CostDriverID = 15". For AddNew (_ID 0) it matches
            // only a row whose key is 0.
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            // Names the view whose permissions apply to saves on this entry.
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            MySaveDataToDatabase[1].TableName = "OA_CostDriverProducts";
            MySaveDataToDatabase[1].ID_FieldName = "OA_CostDriverProductsID";
            MySaveDataToDatabase[1].ORDERBY_String = "OA_CostDriverProductsID";
            MySaveDataToDatabase[1].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;

            // Display version of the same product rows. It supplies the columns such as Code,
            // Product name and Unit that the Set helpers fill in.
            MySaveDataToDatabase[2].TableName = "ViewOA_CostDriverProducts";
            MySaveDataToDatabase[2].ID_FieldName = "OA_CostDriverProductsID";
            MySaveDataToDatabase[2].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            MySaveDataToDatabase[2].TableIsNotForUpdate = true;

            // The numeric action is passed on so the helper can handle the read according to
            // Update, Addnew or Delete.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase((int)UpdateAction, MySaveDataToDatabase, WorkingDataTable,
                                                                         ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans,
                                                                         ActiveDatabase.DBConnection, ActiveDatabase.oTrans,
                                                                         ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!",
                                                                 MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                                                                 Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                                                                 GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, "DORVOTRO_Accounting");
                return false;
            }

            // All three tables are kept by reference. Update saves the same WorkingDataTable
            // objects through the array.
            DataTable_ = WorkingDataTable[0];

            CostDriverProductsDataTable = WorkingDataTable[1];
            CostDriverProductsView = WorkingDataTable[2];

            // From here on, edits to the view run through these handlers: column changes fill
            // dependent columns, and new rows get a sequence number.
            CostDriverProductsView.ColumnChanging += new System.Data.DataColumnChangeEventHandler(this.OnColumnChanging);
            CostDriverProductsView.TableNewRow += new DataTableNewRowEventHandler(this.OnTableNewRow);
            CostDriverProductsView.RowDeleted += new DataRowChangeEventHandler(this.OnRowDeleting);

            // For example, Get(99) with no such row returns false. AddNew continues with an empty
            // table, and so does any call with _ID 0.
            if (UpdateAction != ActionTypeENUM.ActionType_Addnew && DataTable_.Rows.Count == 0 && _ID != 0)
            {
                return false;
            }

            // Only the Update action copies values from the row. A Delete load leaves the fields
            // cleared.
            if (UpdateAction == ActionTypeENUM.ActionType_Update && DataTable_.Rows.Count != 0)
            {
                // _ID is reread from the row in the form GetIntValue gives, instead of keeping the
                // requested value.
                _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
                // Written straight to the field, bypassing the OA_ItemsID setter, so no Code or
                // Name lookup takes place.
                _OA_ItemsID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_ItemsID"].ToString().Trim());
                Description = MyDORVOTRO_Tools.GetStringValue(DataTable_.Rows[0]["Description"].ToString());
            }
            return true;
        }

        // ---------------------------------------------------------------------
        /// <summary>
        /// Adds a new instance.
        /// </summary>
        /// <param name="pActiveDataBase">Database which we use.</param>
        /// <returns>Returns an empty instance. </returns>
        public bool AddNew(DataBase pActiveDataBase)
        {
            // 0 tells GetProperties and the save helper that this is a new record.
            ActiveDatabase = pActiveDataBase;
            _ID = 0;
            return GetProperties(ActionTypeENUM.ActionType_Addnew);
        }

        //**************** GET FUNCTIONS end   ************************

        //**************** ACCESSORS start      ***********************

        public int OA_ItemsID
        {
            get { return _OA_ItemsID; }
            set
            {
                // Everything is reset before the lookup. For example, value 7 with a matching item
                // keeps 7 and its Code and Name, while an unknown id leaves 0 and empty strings.
                _OA_ItemsID = 0;
                _Code = "";
                _Name = "";
                DataTable MyDataTable = new DataTable();
                // The query is run inside the database's current transaction objects, so it also
                // sees rows that are not yet committed.
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_Items].[Code],[OA_Items].[Name] FROM [OA_Items] WHERE [OA_ItemsID]=" + value
                                                         , MyDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout
                                                         , ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (MyDataTable.Rows.Count > 0)
                {
                    _OA_ItemsID = value;
                    _Code = MyDataTable.Rows[0]["Code"].ToString();
                    _Name = MyDataTable.Rows[0]["Name"].ToString();
                }
            }
        }

        //*****************  ACCESSORS end      ***********************
        // ---------------------------------------------------------------------
        /// <summary>
        /// Clears public variables.
        /// </summary>
        private void ClearPublicVariables()
        {
            // Resets exactly the fields that GetProperties and the OA_ItemsID setter fill in.
            _OA_ItemsID = 0;
            _Code = "";
            _Name = "";
            Description = "";
        }

        // **************************************************************
        /// <summary>
        /// Sets the properties.
        /// </summary>
        /// <returns>It returns a void. </returns>
        private void SetProperties()
        {
            // An item id of 0 is stored as DBNull, so the saved row has no link instead of a link
            // to id 0.
            if (OA_ItemsID == 0)
            {
                DataTable_.Rows[0]["OA_ItemsID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["OA_ItemsID"] = OA_ItemsID;
            }
            DataTable_.Rows[0]["Description"] = Description;
        }
        
        // ---------------------------------------------------------------------
        /// <summary>
        /// Saves the instance according to the current action.
        /// <list type="bullet">
        /// <item>ActionType_Edit or ActionType_NewEntry or ActionType_Delete</item>
        /// </list> 
        /// </summary>
        /// <param name="FillIDsInCostDriverProducts">Fills the IDs of saved product rows.</param>
        /// <returns>Returns true if an operation is successful</returns>
        public bool Update(bool FillIDsInCostDriverProducts = false)
        {
            // Field values are written into the row before the checks, so IsActionEnable sees the
            // values about to be saved.
            SetProperties();

            // Returns false without starting a transaction if the user may not perform this
            // action.
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }

            // Checks for this object are made before any rows are merged or a transaction is
            // opened.
            if (!CheckProperties(UpdateAction))
            {
                return false;
            }

            // Fill additional field's datatables which update on current table 
            Fill_CostDriverProductsDataTable();

            // Begins a transaction, or joins one, and records which case applies in
            // IsExternalDBTransaction.
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition,
                                                                    ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                                                                    ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            // Applies the user's view permissions to every entry of the struct array before
            // saving.
            ActiveDatabase.SetViewPermissionForStruct((int)UpdateAction, MySaveDataToDatabase);

            // Saves the main row together with the product rows in one call, inside the
            // transaction. _ID is passed by reference.
            bool ok = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase((int)UpdateAction, ref _ID, -1, "", MySaveDataToDatabase, WorkingDataTable,
                                                                ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans,
                                                                ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout,
                                                                ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name);

            if (!ok)
            {
                // Rolls back before logging, and the logged description starts with the record key
                // from RecordVisualizer.
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                                                     Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name,
                                                     System.Reflection.MethodInfo.GetCurrentMethod().Name, "DORVOTRO_Administrate");

                return false;
            }
            else
            {
                MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                // After commit, the key is read from the saved row, so a new record's _ID is
                // whatever value ended up in that row.
                _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());
                // Saved product ids are matched back by SequenceNumber. For example, a view row
                // with SequenceNumber 3 and no id gets the id of the database row whose
                // SequenceNumber is 3.
                if (FillIDsInCostDriverProducts)
                {  // Fills extra values
                    DataTable MyDataTable = new DataTable();
                    MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_CostDriverProductsID],[SequenceNumber] FROM [OA_CostDriverProducts] WHERE [" + IDFieldName + "]=" + _ID.ToString(),
                        MyDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                    for (int i = 0; i < MyDataTable.Rows.Count; i++)
                    {
                        int j = MyDORVOTRO_Tools.FindInDataTable(CostDriverProductsView, "SequenceNumber", MyDataTable.Rows[i]["SequenceNumber"].ToString(), 0, false);
                        if (j != -1)
                        {
                            CostDriverProductsView.Rows[j]["OA_CostDriverProductsID"] = MyDataTable.Rows[i]["OA_CostDriverProductsID"];
                        }
                        j = MyDORVOTRO_Tools.FindInDataTable(CostDriverProductsDataTable, "SequenceNumber", MyDataTable.Rows[i]["SequenceNumber"].ToString(), 0, false);
                        if (j != -1)
                        {
                            CostDriverProductsDataTable.Rows[j]["OA_CostDriverProductsID"] = MyDataTable.Rows[i]["OA_CostDriverProductsID"];
                        }
                    }
                    // Accepting changes on the view keeps the copied ids from showing as pending
                    // edits. CostDriverProductsDataTable is left as it is.
                    CostDriverProductsView.AcceptChanges();
                }
            }

            return true;
        }

        // ---------------------------------------------------------------------
        /// <summary>
        /// It checks that the properties are ok. 
        /// </summary>
        /// <param name="UpdateAction">An ActionType.</param>
        /// <returns>Returns true if an operation is successful</returns>
        private bool CheckProperties(ActionTypeENUM UpdateAction)
        {
            // When LicenseManufacturing is 0, this object may not save, and error 51228 is logged.
            if (ActiveDatabase.LicenseManufacturing == 0)
            {
                ActiveDatabase.ErrorAdd(51228, "", "You can not use this object."
                                                                   , "", ErrorTypeENUM.ErrorType_Error,
                                                                    Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name,
                                                                    "ListRefresh", "DORVOTRO_Accounting");
                return false;
            }

            return true;
        }

        // **************************************************************
        /// <summary>
        /// Visualises record.
        /// </summary>
        /// <returns>It returns a value. </returns>
        private string RecordVisualizer()
        {
            // Gives a prefix such as "OA_CostDriverID=15\n" for error descriptions.
            return IDFieldName.ToString() + "=" + _ID.ToString() + "\n"; ;
        }

        #region Working with additional fields

        public DataTable GetDataTableCostDriverProducts()
        {
            // Returns the live view table, not a copy, so edits the caller makes to it fire this
            // class's handlers.
            return CostDriverProductsView;
        }

        /// <summary>
        /// Runs in two passes. The first deletes product rows whose id is 0 or whose id no longer
        /// appears in the view. The second copies each remaining view row into its matching table
        /// row, or into a new row.
        /// </summary>
        public void Fill_CostDriverProductsDataTable()
        {
            // Delete records from datatable for update which are not in view CostDriverProducts
            for (int i = 0; i < CostDriverProductsDataTable.Rows.Count; i++)
            {
                // Rows with id 0 are deleted here. Any view row without an id is then added again
                // as new in the second pass.
                if (MyDORVOTRO_Tools.GetIntValue(CostDriverProductsDataTable.Rows[i]["OA_CostDriverProductsID"].ToString()) == 0)
                {
                    CostDriverProductsDataTable.Rows[i].Delete();
                }
                else if (MyDORVOTRO_Tools.FindInDataTable(CostDriverProductsView, "OA_CostDriverProductsID", CostDriverProductsDataTable.Rows[i]["OA_CostDriverProductsID"].ToString(), 0, false) == -1)
                {
                    CostDriverProductsDataTable.Rows[i].Delete();
                }
            }

            // Merge view and updatable datatable
            bool IsNewRecord = false;
            for (int i = 0; i < CostDriverProductsView.Rows.Count; i++)
            {
                // Deleted view rows are skipped, because reading fields of a deleted row through
                // the default version throws.
                if (CostDriverProductsView.Rows[i].RowState == DataRowState.Deleted) continue;
                IsNewRecord = false;
                int PositionInOriginal = -1;
                // Only ids above 0 are looked up. Anything else is treated as a new row.
                if (MyDORVOTRO_Tools.GetIntValue(CostDriverProductsView.Rows[i]["OA_CostDriverProductsID"].ToString()) > 0)
                {
                    PositionInOriginal = MyDORVOTRO_Tools.FindInDataTable(CostDriverProductsDataTable, "OA_CostDriverProductsID",
                                                                   CostDriverProductsView.Rows[i]["OA_CostDriverProductsID"].ToString(), 0, false);
                }
                if (PositionInOriginal == -1)
                {
                    IsNewRecord = true;
                }
                DataRow TempRow;
                if (IsNewRecord)
                {
                    TempRow = CostDriverProductsDataTable.NewRow();
                }
                else
                {
                    TempRow = CostDriverProductsDataTable.Rows[PositionInOriginal];
                }

                // Begin fill fields
                if (MyDORVOTRO_Tools.GetIntValue(CostDriverProductsView.Rows[i]["OA_ItemsID"].ToString()) == 0)
                {
                    TempRow["OA_ItemsID"] = DBNull.Value;
                }
                else
                {
                    TempRow["OA_ItemsID"] = CostDriverProductsView.Rows[i]["OA_ItemsID"];
                }
                if (MyDORVOTRO_Tools.GetIntValue(CostDriverProductsView.Rows[i]["OA_StockUnitsID"].ToString()) == 0)
                {
                    TempRow["OA_StockUnitsID"] = DBNull.Value;
                }
                else
                {
                    TempRow["OA_StockUnitsID"] = CostDriverProductsView.Rows[i]["OA_StockUnitsID"];
                }
                // These are copied as they are. SequenceNumber is the key that Update later uses
                // to match saved ids back to rows.
                TempRow["Coefficient"] = CostDriverProductsView.Rows[i]["Coefficient"];
                TempRow["Quantity"] = CostDriverProductsView.Rows[i]["Quantity"];
                TempRow["SequenceNumber"] = CostDriverProductsView.Rows[i]["SequenceNumber"];                       

                // New rows are added only after all their fields are set.
                if (IsNewRecord)
                {
                    CostDriverProductsDataTable.Rows.Add(TempRow);
                }
            }
        }

        private void OnColumnChanging(object sender, DataColumnChangeEventArgs args)
        {
            // Returns at once while a Set helper is writing dependent columns of the same row.
            if (SecondSetValue)
            {
                return;
            }

            try
            {
                switch (args.Column.ColumnName)
                {
                    case "OA_ItemsID":
                        {
                            // If the helper reports failure, the proposed value is replaced by the
                            // current cell value, so the cell stays unchanged.
                            if (!SetOA_ItemsID(args.ProposedValue.ToString(), args.Row))
                            {
                                args.ProposedValue = args.Row[args.Column.ColumnName];
                                SecondSetValue = true;
                            }
                            break;
                        }
                    case "OA_StockUnitsID":
                        {
                            if (!SetOA_StockUnitsID(args.ProposedValue.ToString(), args.Row))
                            {
                                args.ProposedValue = args.Row[args.Column.ColumnName];
                                SecondSetValue = true;
                            }
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
            catch
            {
            }
            // Cleared after every handled event, so the next user edit is processed normally.
            SecondSetValue = false;

        }

        /// <summary>
        /// One Item instance is reused for every item lookup made by the handlers.
        /// </summary>
        private Item MyItem = new Item();

        private bool SetOA_ItemsID(string NewValue, DataRow CurrentRow)
        {
            // The flag is raised before the row writes, so their nested ColumnChanging events
            // return early. Because of this, the OA_StockUnitsID write below does not reach
            // SetOA_StockUnitsID, and Unit comes from the item instead.
            SecondSetValue = true;
            if (NewValue != "" && NewValue != "0")
            {
                // For example, choosing item 12 fills in its Code, name, stock unit and Unit and
                // sets Quantity and Coefficient to 1. If the lookup fails, the other columns keep
                // their values.
                if (MyItem.GetByID(MyDORVOTRO_Tools.GetIntValue(NewValue), ActiveDatabase))
                {
                    CurrentRow["Code"] = MyItem.Code;
                    CurrentRow["Product name"] = MyItem.Name;
                    CurrentRow["OA_StockUnitsID"] = MyItem.OA_StockUnitsID;
                    CurrentRow["Unit"] = MyItem.Unit;
                    CurrentRow["Quantity"] = 1;
                    CurrentRow["Coefficient"] = 1;
                }
            }
            else
            {
                // An empty or "0" id clears the dependent columns and zeroes Quantity and
                // Coefficient.
                CurrentRow["Code"] = "";
                CurrentRow["Product name"] = "";
                CurrentRow["OA_StockUnitsID"] = 0;
                CurrentRow["Unit"] = "";
                CurrentRow["Quantity"] = 0;
                CurrentRow["Coefficient"] = 0;
            }
            return true;
        }

        private bool SetOA_StockUnitsID(string NewValue, DataRow CurrentRow)
        {
            SecondSetValue = true;
            if (NewValue != "" && NewValue != "0")
            {
                // Looks up Unit in OA_StockUnits for the chosen unit id, within the current
                // transaction.
                CurrentRow["Unit"] = MyDORVOTRO_Tools.GetValue("Unit", "OA_StockUnits", "[OA_StockUnitsID]=" + MyDORVOTRO_Tools.GetIntValue(NewValue)
                                                             , ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout
                                                             , ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
            else
            {
                CurrentRow["Unit"] = "";
            }
            return true;
        }

        private void OnTableNewRow(object sender, DataTableNewRowEventArgs args)
        {
            // Gives the new row the highest SequenceNumber among existing rows plus one. Deleted
            // rows still count through their original values, so rows numbered 1, 2 and a deleted
            // 5 give the new row 6.
            int MaxSequenceNumber = 0;
            for (int i = 0; i < CostDriverProductsView.Rows.Count; i++)
            {
                DataRowVersion Version = CostDriverProductsView.Rows[i].RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Default;
                if (MyDORVOTRO_Tools.GetIntValue(CostDriverProductsView.Rows[i]["SequenceNumber", Version].ToString()) > MaxSequenceNumber)
                {
                    MaxSequenceNumber = MyDORVOTRO_Tools.GetIntValue(CostDriverProductsView.Rows[i]["SequenceNumber", Version].ToString());
                }
            }
            args.Row["SequenceNumber"] = MaxSequenceNumber + 1;
            // Links the new row to the current record. After AddNew, that link is 0.
            args.Row["OA_CostDriverID"] = _ID;
        }

        private void OnRowDeleting(object sender, DataRowChangeEventArgs args)
        {
        }

        #endregion        

        // ---------------------------------------------------------------------
        /// <summary>
        /// Deletes data from table
        /// </summary>
        /// <param name="pID">ID value</param>
        /// <param name="pActiveDataBase">Database which we use.</param>
        /// <returns>Returns true if deletion is succeed.</returns>
        public bool Delete(int pID, DataBase pActiveDataBase)
        {
            // Loads the record under the Delete action, which fills the tables but leaves the
            // fields cleared, and then removes it.
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            if (!GetProperties(ActionTypeENUM.ActionType_Delete))
            {
                return false;
            }
            return RealDelete();
        }

        // ---------------------------------------------------------------------
        /// <summary>
        ///It deletes data.
        /// </summary>
        /// <returns>Returns true if deletion is succeed.</returns>
        private bool RealDelete()
        {
            // The action is set here, so RealDelete always saves as a delete, whatever was loaded
            // before.
            UpdateAction = ActionTypeENUM.ActionType_Delete;

            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }

            // The same license rule as CheckProperties, applied inline for deletes.
            if (ActiveDatabase.LicenseManufacturing == 0)
            {
                ActiveDatabase.ErrorAdd(51228, "", "You can not use this object."
                                                                   , "", ErrorTypeENUM.ErrorType_Error,
                                                                    Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name,
                                                                    "ListRefresh", "DORVOTRO_Accounting");
                return false;

            }
            
            // The transaction is handled as in Update: begin or join, then commit or roll back
            // according to IsExternalDBTransaction.
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition,
                                                                    ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                                                                    ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            ActiveDatabase.SetViewPermissionForStruct((int)UpdateAction, MySaveDataToDatabase);
            // Unlike Update, this call passes "Name" as the fourth argument. The save helper
            // carries out the delete for all the struct entries in one call.
            bool ok = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase((int)UpdateAction, ref _ID, -1, "Name", MySaveDataToDatabase, WorkingDataTable
                                                                , ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection
                                                                , ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog
                                                                , ActiveDatabase.OA_UsersID, this.GetType().Name);
            if (!ok)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription,
                                                     MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                                                     Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                                                     this.GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, "DORVOTRO_Administrate");
                return false;
            }
            else
            {
                MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            }
            return true;
        }
    }
}
