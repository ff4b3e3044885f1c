/*
 * Loads, edits, saves and deletes one cost-centre row of the OA_CostCentre table, which forms a
 * tree through its ParentID column, and reads lists of cost centres from the ViewOA_CostCentre
 * view. Each public entry point first stores the DataBase it receives in ActiveDatabase, and every
 * later query, error report and transaction goes through it. Get, GetByID or AddNew builds the
 * MySaveDataToDatabase query descriptions and the WorkingDataTable results that hold the record
 * and its parent row. The caller then changes the public fields and calls Update, which copies
 * them into that row, checks the name and parent rules, and saves them in a transaction together
 * with the tree's leaf and level flags. Delete reloads the record by ID itself and refuses any
 * record that still has children, while the list methods keep their own one-entry description and
 * result array apart from the loaded record's.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Runtime.InteropServices;
using GalmeBex;

namespace OA_BusinessObject
{
    /// <summary>
    /// COM-visible, so COM clients see the public fields, properties and methods. A typical edit
    /// sequence is Get or AddNew, then field assignments, then Update, because Update works on the
    /// row and query descriptions that those loaders build.
    /// </summary>
    [ComVisible(true)]
    public class CostCentre
    {
        /// <summary>
        /// Null until Get, GetByID, AddNew, Delete or ListFillData assigns it. The CityName,
        /// SalePriceType and OA_SalePriceTypesID setters dereference it for any non-blank or
        /// nonzero value, so assigning those first throws a NullReferenceException.
        /// </summary>
        DataBase ActiveDatabase = null;     // As DataBase		
        /// <summary>
        /// GetProperties sets this to the action it is given, PrepareNewProperties sets Addnew and
        /// Delete sets Delete. Update passes it to IsActionEnable, CheckProperties,
        /// SetViewPermissionForStruct and the save helper, so it decides between insert and update.
        /// </summary>
        public ActionTypeENUM UpdateAction = ActionTypeENUM.ActionType_Addnew; //Define if Add new or update

        #region Public variables

        /// <summary>
        /// Zero for a record that is not yet saved. Get(int) and Delete set it before loading, a
        /// load refreshes it from the row, and Update passes it by ref to the save helper and then
        /// rereads it from the saved row.
        /// </summary>
        private int _ID;            // As integer
        /// <summary>
        /// ViewName serves the list reads, the permission checks and the group-name lookup.
        /// TableName is the base table used for single-record reads, saves and the tree queries.
        /// </summary>
        public string ViewName = "ViewOA_CostCentre";
        public string TableName = "OA_CostCentre";
        public string IDFieldName = "OA_CostCentreID";
        public int PreviousParentID;
        public string CostCentreComment;
        /// <summary>
        /// Zero means the record has no parent. FillParentProperties overwrites this field after
        /// every load, and SetProperties writes it into ParentID as a number, including 0, rather
        /// than as DBNull.
        /// </summary>
        public int CostCentreParentID;
        private string _CostCentreName; // As string
        /// <summary>
        /// Serves as the input of AddNew(string) and as the trimmed Name of the parent row after
        /// FillParentProperties.
        /// </summary>
        public string ParentCostCentre;   
        public string Address;
        /// <summary>
        /// A plain field, so writing it does not refresh CityName. The CityName setter resets it,
        /// and SetProperties stores 0 as DBNull.
        /// </summary>
        public int OA_CityID;
        private string _CityName;
        private string _SalePriceType;
        private int _OA_SalePriceTypesID;
        public string Zip;
        /// <summary>
        /// SetProperties stores a value of 0 as DBNull. CostCentreGroup is only read, from the
        /// view's "Cost centre group" column, and is never written back.
        /// </summary>
        public int CostCentreGroupID; // Cost centre group ID
        public string CostCentreGroup;   // Cost centre group  name

        #endregion ' Public variables

        # region properties

        /// <summary>
        /// Read-only to callers; the value comes from Get, GetByID, Delete or a successful Update.
        /// </summary>
        public int ID
        {
            get { return _ID; }			
        } // End property ID

        /// <summary>
        /// Must be unique across the table; CheckProperties enforces this, and Get(string) uses the
        /// name as its lookup key.
        /// </summary>
        public string CostCentreName
        {
            get
            { 	
                return _CostCentreName;
            }
            set
            {
                // Removes every Environment.NewLine sequence, so on Windows "North\r\nBranch"
                // becomes "NorthBranch". A null value throws a NullReferenceException from
                // Replace.
                _CostCentreName = value.Replace(Environment.NewLine, "");
            }
        } // End property CostCentreName

        /// <summary>
        /// Assigning a name resolves it to OA_CityID through a lookup on OA_City.Name.
        /// </summary>
        public string CityName
        {
            get
            { 	
                return _CityName;
            }
            set
            {
                // Resetting first means that a blank or unknown name leaves OA_CityID at 0, which
                // SetProperties saves as a null city.
                OA_CityID = 0;
                // A blank name returns before any query runs, so this path does not need
                // ActiveDatabase.
                if (value.Trim() == "")
                {
                    return;
                }
                string OA_CityIDStr;
                // Doubles each single quote and uses an N'' Unicode literal, so "St. John's"
                // becomes Name = N'St. John''s'.
                OA_CityIDStr = MyDORVOTRO_Tools.GetValue("OA_CityID", "OA_City", 
                    "Name = N'" + value.Trim().Replace("'", "''") + "'", ActiveDatabase.DBCeConnection,
                    ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                // An empty result means no city has that name. Error 51147 is recorded and
                // OA_CityID stays 0.
                if (OA_CityIDStr == "")
                {
                    ActiveDatabase.ErrorAdd(51147, "", "[" + value.Trim() + "] " + "<T>Record is not in table.</T>", "",
                                    ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                    GetType().Name, "CityName", "DORVOTRO_Accounting");
                    return;
                }
                _CityName = value.Trim();
                OA_CityID = MyDORVOTRO_Tools.GetIntValue(OA_CityIDStr);
            }
        } // End property City

        /// <summary>
        /// Assigning a description resolves it to an OA_SalePriceTypes ID through the
        /// OA_SalePriceTypesID setter.
        /// </summary>
        public string SalePriceType
        {
            get
            { 	
                return _SalePriceType;
            }
            set
            {
                // Uses the ID setter with 0, which clears both the ID and the description and
                // returns before any license check or query.
                OA_SalePriceTypesID = 0;
                if (value.Trim() == "")
                {
                    return;
                }
                string OA_SalePriceTypesIDStr;
                // Finds the ID whose Description equals the trimmed text; quotes are doubled as in
                // CityName.
                OA_SalePriceTypesIDStr = MyDORVOTRO_Tools.GetValue("OA_SalePriceTypesID", "OA_SalePriceTypes",
                    "Description = N'" + value.Trim().Replace("'", "''") + "'", ActiveDatabase.DBCeConnection,
                    ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                // No matching description records error 51226 and leaves both fields cleared.
                if (OA_SalePriceTypesIDStr == "")
                {
                    ActiveDatabase.ErrorAdd(51226, "", "[" + value.Trim() + "] " + "<T>Record is not in table.</T>", "",
                                    ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                    GetType().Name, "SalePriceType", "DORVOTRO_Accounting");
                    return;
                }
                // The ID setter on the next line clears this text again and reloads it by ID, so
                // the value kept at the end is the table's own Description for the found ID.
                _SalePriceType = value.Trim();
                OA_SalePriceTypesID = MyDORVOTRO_Tools.GetIntValue(OA_SalePriceTypesIDStr);
            }
        } // End property SalePriceType
        #region

        /// <summary>
        /// Assigning an ID loads its description, but only under a nonzero managerial-accounting
        /// license.
        /// </summary>
        public int OA_SalePriceTypesID
        {
            get
            { 	
                return _OA_SalePriceTypesID;
            }
            set
            {
                // Both backing fields are cleared up front, so every early return leaves ID 0 and
                // an empty description.
                _SalePriceType = "";
                _OA_SalePriceTypesID = 0;
                // Zero means no sale price type and needs neither ActiveDatabase nor a license.
                if (value == 0)
                {
                    return;
                }
                // License checking
                if (ActiveDatabase.LicenseManagerialAccounting == 0)
                {
                    // A license value of 0 rejects any nonzero ID with error 51214 and leaves both
                    // fields cleared.
                    ActiveDatabase.ErrorAdd(51214, "", "You can not use this object.", "", 
                                ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, 
                                "ListRefresh", "DORVOTRO_Accounting");
                    return;
                }
                string OA_SalePriceTypesIDStr; 
                // Looks up the Description for this ID; the integer goes straight into the WHERE
                // text.
                OA_SalePriceTypesIDStr = MyDORVOTRO_Tools.GetValue("[Description]", "OA_SalePriceTypes", "[OA_SalePriceTypesID]=" + value,
                    ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                _SalePriceType = MyDORVOTRO_Tools.GetStringValue(OA_SalePriceTypesIDStr);
                // The ID is kept only when a non-empty description comes back. For example, an ID
                // of 7 with no row ends as ID 0 with an empty description.
                if (_SalePriceType != "")
                { // Found 
                    _OA_SalePriceTypesID = value;
                }
            }
        } // End property OA_SalePriceTypesID
        #endregion
        #endregion

        # region DORVOTRO_Tools

        /// <summary>
        /// Runs every query and save in this class. After a failed call, its ErrorNumber,
        /// ErrorDescription and ErrorCommand are read to build the error report.
        /// </summary>
        private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();	

        /// <summary>
        /// A one-entry description and result array used only by the list methods, separate from
        /// the single-record ones.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;

        private System.Data.DataTable[] WorkingDataTableForList;

        /// <summary>
        /// After a load this is the same object as WorkingDataTable[0], so the values SetProperties
        /// writes into Rows[0] are the ones the save helper sees.
        /// </summary>
        private DataTable DataTable_ = new DataTable(); //main table in view

        /// <summary>
        /// Holds the parent row (zero or one row) that FillParentProperties reads.
        /// </summary>
        private DataTable ParentDataTable_ = new DataTable();

        /// <summary>
        /// DbAdapter to use for filling DataSet
        /// </summary>
        private SqlDataAdapter DBSqlDataAdapter;

        /// <summary>
        /// Passed by ref to ReadDataFromDatabase on the list path only.
        /// </summary>
        private SqlCeDataAdapter DBCeSqlCeDataAdapter;

        /// <summary>
        /// Built by GetProperties with three entries or by PrepareNewProperties with two, then
        /// consumed by Update and Delete through SetViewPermissionForStruct and
        /// SaveOneToManyDataToDatabase.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;

        /// <summary>
        /// Receives one DataTable per entry in MySaveDataToDatabase, in the same order.
        /// </summary>
        private System.Data.DataTable[] WorkingDataTable;

        private DataTable DataTableForCheckProps = new DataTable();

        /// <summary>
        /// Filled by ref in DB_BeginTransaction and passed back to the matching commit or rollback
        /// call.
        /// </summary>
        private bool IsExternalDBTransaction = false;

        #endregion

        #region All methods, generally

        /// <summary>
        /// Convenience wrapper around ListFillData that returns the table instead of a success
        /// flag. On a failed read it returns what the fallback empty read produced, and the failure
        /// shows only in the DataBase error list.
        /// </summary>
        public System.Data.DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            // ListRefresh replaces this instance with the table it reads.
            DataTable returnDataTable = new DataTable();
            ListFillData(pActiveDataBase: pActiveDataBase,
                         ListDataTable: ref returnDataTable,
                         SELECT_TOP_RecordsCount: SELECT_TOP_RecordsCount,
                         Filter_String: Filter_String,
                         SORT_String: SORT_String);
            return returnDataTable;
        }

        #endregion

        #region List part ===========================================================================

        /// <summary>
        /// Stores the database and builds the one-entry description for the view. ListRefresh
        /// depends on this array, so this method must run before any ListRefresh call.
        /// </summary>
        public bool ListFillData(DataBase pActiveDataBase, ref System.Data.DataTable ListDataTable,
                        int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            ActiveDatabase = pActiveDataBase;
            MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableForList = new System.Data.DataTable[1];
            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            // ListRefresh overwrites this WHERE, so the filter reaches the query only through
            // GetViewPermission there.
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
            return ListRefresh(ref ListDataTable, Filter_String, SORT_String); 
        }

        /// <summary>
        /// This method will updata specific list
        /// </summary>
        public bool ListRefresh(ref System.Data.DataTable ListDataTable, string Filter_String, string SORT_String)
        {
            // Can be called again with a new filter and sort order, reusing the description and
            // database stored by ListFillData.
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;
            // Without read rights, the always-false "1=2" condition returns an empty table with
            // the view's columns. No error is recorded and the method still returns true.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }
            else
            {
                // The caller's filter is passed through GetViewPermission, whose result becomes
                // the WHERE clause.
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String, -1);
            }
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, 
                                                WorkingDataTableForList, ActiveDatabase.DBCeConnection, 
                                                ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans,
                                                ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, 
                                                ActiveDatabase.CommandTimeout))
            {
                // The error is recorded before the fallback read, so the caller can find the cause
                // even though only false is returned.
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", 
                                        MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, 
                                        ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                        GetType().Name, "ListRefresh", "DORVOTRO_Accounting");

                MySaveDataToDatabaseForList[0].WHERE_String = "1=2"; // Return blank database
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList,
                                                WorkingDataTableForList, ActiveDatabase.DBCeConnection,
                                                ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans,
                                                ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans,
                                                ActiveDatabase.CommandTimeout);

                try
                {
                    ListDataTable = WorkingDataTableForList[0];
                }
                catch
                { //return nothing
                }
                return false;
            }
            // On success, the caller's reference now points to the helper's freshly read table.
            ListDataTable = WorkingDataTableForList[0];
            return true;
        } // End Sub List_Refresh

        /// <summary>
        /// The ActiveDatabase and ViewName parameters shadow the fields of the same names, so this
        /// call uses the passed values and leaves the object's stored database unchanged. The key
        /// column comes from the IDFieldName field.
        /// </summary>
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, System.Data.DataTable ListDataTable,
                                             string ViewName, string ID_FieldName, int ID_Values)
        {
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values,
                                                       ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                                                       ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, 
                                                       ActiveDatabase.CommandTimeout);
        } // End Sub ListSynchronizeOneRecord

        #endregion

        #region Object methods ======================================================================

        /// <summary>
        /// The name goes through the CostCentreName setter, so newline sequences are removed before
        /// the lookup. Returns false when the table is unreadable, the read fails or no row
        /// matches.
        /// </summary>
        public bool Get(string pCostCentreName, DataBase pActiveDataBase)
        {
            CostCentreName = pCostCentreName;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, GetValueByID: false);
        } // End function Get

        /// <summary>
        /// Loads by key. Returns false when the table is unreadable, the read fails or no row has
        /// this ID.
        /// </summary>
        public bool Get(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, GetValueByID: true);
        } // End function Get

        /// <summary>
        /// Does exactly what Get(int, DataBase) does.
        /// </summary>
        public bool GetByID(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, GetValueByID: true);
        } // End function GetByID

        /// <summary>
        /// Reads the record, its parent row and its view row in one helper call, then fills the
        /// fields from them. The GetValueByID flag chooses whether _ID or CostCentreName is the
        /// lookup key.
        /// </summary>
        private bool GetProperties(ActionTypeENUM pUpdateAction, bool GetValueByID)
        {
            UpdateAction = pUpdateAction;
            // The field that serves as the lookup key is kept and the other one is cleared.
            ClearPublicVariables(GetValueByID);  // Set to blank, keeping read only properties
            // Check for update
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                // An unreadable table returns false without recording an error here.
                return false;
            }
            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[3];
            WorkingDataTable = new System.Data.DataTable[3];
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            if (GetValueByID)
            { // Select one record by ID
                // For _ID = 12 this gives "WHERE OA_CostCentreID = 12".
                MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID; 
            }
            else
            { // Select one record by [Name]
                MySaveDataToDatabase[0].WHERE_String = "WHERE [Name]=N'" + CostCentreName.Replace("'", "''") + "'";
            }
            // Entry 0 is the only entry that is saved; its permissions come from the view.
            MySaveDataToDatabase[0].ViewForPermission = ViewName; // Checking permissions
            // --- Parent props
            MySaveDataToDatabase[1].TableIsNotForUpdate = true;
            MySaveDataToDatabase[1].TableName = TableName;
            MySaveDataToDatabase[1].ID_FieldName = IDFieldName;
            // The parent query selects the row whose ID equals the ParentID of the current record.
            // With _ID = 12 and ParentID = 3, it reads as WHERE OA_CostCentreID IN (SELECT
            // ParentID FROM OA_CostCentre WHERE OA_CostCentreID=12) and returns row 3. When
            // loading by name, the subquery finds the record by its name.
            MySaveDataToDatabase[1].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT ParentID FROM " + TableName;
            if (GetValueByID)
                MySaveDataToDatabase[1].WHERE_String = MySaveDataToDatabase[1].WHERE_String + " WHERE " + IDFieldName + "=" + _ID + ")"; 
            else
                MySaveDataToDatabase[1].WHERE_String = MySaveDataToDatabase[1].WHERE_String + " WHERE [Name]=N'" + CostCentreName.Replace("'", "''") + "')";
            // --- CostCentreGroup
            MySaveDataToDatabase[2].TableIsNotForUpdate = true;
            // Entry 2 reads the same record from the view only to obtain its "Cost centre group"
            // name.
            MySaveDataToDatabase[2].TableName = "ViewOA_CostCentre";
            MySaveDataToDatabase[2].ID_FieldName = IDFieldName;
            if (GetValueByID)
            { // Select one record by ID
                MySaveDataToDatabase[2].WHERE_String = " WHERE " + IDFieldName + "=" + _ID;
            }
            else
            { // Select one record by [Name]
                MySaveDataToDatabase[2].WHERE_String = "WHERE [Name]=N'" + MyDORVOTRO_Tools.GetStringValue(CostCentreName).Replace("'", "''") + "'";
            }
            // A failed read records the helper's error and returns false, leaving the fields
            // cleared.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable,
                                                ActiveDatabase.DBCeConnection,
                                                ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, 
                                                ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", 
                                        MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, 
                                        ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                        GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                return false;
            }
            DataTable_ = WorkingDataTable[0];
            ParentDataTable_ = WorkingDataTable[1];
            // Only an Addnew action may continue without a row, and every caller shown here passes
            // Update or Delete, so a missing record returns false.
            if (UpdateAction != ActionTypeENUM.ActionType_Addnew && DataTable_.Rows.Count == 0)
            {
                return false; // NO record for update
            }
            // Fill properties
            if (DataTable_.Rows.Count > 0)
            {
                // When loading by name, this is where _ID gets its value, since
                // ClearPublicVariables had set it to 0.
                _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
                // The loaded ParentID; Update passes it to SetLeafAndLevelProperties as the old
                // parent, whose leaf flag is recalculated when the parent changes.
                PreviousParentID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["ParentID"].ToString());
                CostCentreComment = DataTable_.Rows[0]["Comment"].ToString().Trim();
                CostCentreParentID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["ParentID"].ToString());
                // Assigned through the setter without Trim, unlike the other text columns.
                CostCentreName = DataTable_.Rows[0]["Name"].ToString();
                Address = DataTable_.Rows[0]["Address"].ToString().Trim();
                OA_CityID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_CityID"].ToString().Trim());
                // The CityName setter looks the name up again and resets OA_CityID from it. An
                // unmatched ID yields an empty name, which leaves OA_CityID at 0.
                CityName = MyDORVOTRO_Tools.GetValue("Name", "OA_City", "OA_CityID=" + OA_CityID, 
                                                ActiveDatabase.DBCeConnection,
                                                ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, 
                                                ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                // Sets the backing fields directly, bypassing the OA_SalePriceTypesID setter and
                // its license check.
                _OA_SalePriceTypesID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_SalePriceTypesID"].ToString().Trim());
                _SalePriceType = MyDORVOTRO_Tools.GetValue("Description", "OA_SalePriceTypes", "OA_SalePriceTypesID=" + _OA_SalePriceTypesID,
                                                ActiveDatabase.DBCeConnection,
                                                ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                                                ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                Zip = DataTable_.Rows[0]["Zip"].ToString().Trim();
                CostCentreGroupID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_CostCentreGroupID"].ToString());
                // Indexes Rows[0] of the view result from entry 2.
                CostCentreGroup = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[2].Rows[0]["Cost centre group"].ToString());
            }
            // Replaces the CostCentreParentID read above with the key of the parent row. If
            // ParentID points to no row, CostCentreParentID becomes 0 while PreviousParentID keeps
            // the stored value.
            FillParentProperties();
            return true;
        } // End function GetProperties
            

        /// <summary>
        /// Shared by the load path and the add-new path. It resets both parent fields and fills
        /// them only when the parent query returned a row.
        /// </summary>
        private void FillParentProperties()
        {
            ParentCostCentre = "";
            CostCentreParentID = 0;
            if (ParentDataTable_.Rows.Count > 0)
            {
                ParentCostCentre = ParentDataTable_.Rows[0]["Name"].ToString().Trim();
                // int.Parse throws a FormatException if the key column does not hold a plain
                // integer.
                CostCentreParentID = int.Parse(ParentDataTable_.Rows[0][IDFieldName].ToString());
            }
        }

        /// <summary>
        /// An empty parent name creates a root cost centre; any other name must match an existing
        /// row.
        /// </summary>
        public bool AddNew(string pParentCostCentreName, DataBase pActiveDataBase)
        {
            // Add new
            ActiveDatabase = pActiveDataBase;
            ParentCostCentre = pParentCostCentreName;
            return PrepareNewProperties(GetByID: false);
        } // End function AddNew

        /// <summary>
        /// A parent ID of 0 creates a root cost centre; any other ID must exist.
        /// </summary>
        public bool AddNew(int pParentID, DataBase pActiveDataBase)
        {
            // Add new
            ActiveDatabase = pActiveDataBase;
            CostCentreParentID = pParentID;
            return PrepareNewProperties(GetByID: true);
        } // End function AddNew

        /// <summary>
        /// The flag chooses which key survives. With true, _ID stays and the name is cleared; with
        /// false, the name stays and _ID becomes 0. The parent and group fields are left untouched.
        /// </summary>
        private void ClearPublicVariables(bool GetValueByID)
        { 
            if (GetValueByID)
            {
                CostCentreName = "";
            }
            else
            { 
                _ID = 0;
            }
            CostCentreComment = "";
            Address = "";
            OA_CityID = 0;
            // Goes through the setter, which zeroes OA_CityID and returns without running a query.
            CityName = "";
            _OA_SalePriceTypesID = 0; 
            _SalePriceType = "";
            Zip = "";
        } // End function ClearPublicVariables

        private bool PrepareNewProperties(bool GetByID)
        {
            UpdateAction = ActionTypeENUM.ActionType_Addnew;  // Insert new record         
            ClearPublicVariables(GetByID);  // Set to blank, keeping read only properties
            // Forced to 0 even on the by-ID path, where ClearPublicVariables had kept it.
            _ID = 0;

            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[2];
            WorkingDataTable = new System.Data.DataTable[2];
           
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            // Reads the table with key 0 to serve as the new-record row. SetProperties later
            // writes Rows[0] of this table, so a row has to be present there before Update.
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
            MySaveDataToDatabase[0].ViewForPermission = ViewName; // Checking permissions
            // Parent props
            MySaveDataToDatabase[1].TableIsNotForUpdate = true;
            MySaveDataToDatabase[1].TableName = TableName;
            MySaveDataToDatabase[1].ID_FieldName = IDFieldName;
            if (GetByID)
            { // Get by ID
                // Looks up the requested parent by key, for example "WHERE OA_CostCentreID=5".
                MySaveDataToDatabase[1].WHERE_String = "WHERE " + IDFieldName + "=" + CostCentreParentID;
            }
            else
            { // Get by Name
                MySaveDataToDatabase[1].WHERE_String = "WHERE [Name]=N'" + ParentCostCentre.Replace("'", "''") + "'";
            }
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(0, MySaveDataToDatabase, WorkingDataTable,
                                                ActiveDatabase.DBCeConnection,
                                                ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans,
                                                ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!",
                                        MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                                        ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                        GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting");
                return false;
            }
            DataTable_ = WorkingDataTable[0];
            ParentDataTable_ = WorkingDataTable[1];            
            // Only a requested parent is checked. AddNew(0) or AddNew("") skips the check and
            // gives a root record, while AddNew(5) with no row 5 records error 51001 and returns
            // false.
            if ((GetByID && CostCentreParentID > 0) || (!GetByID && ParentCostCentre != ""))
            { 
                if (ParentDataTable_.Rows.Count == 0)
                {
                    ActiveDatabase.ErrorAdd(51001, "", "<T>Parent</T>" +
                                            (GetByID ? " ID [" + CostCentreParentID.ToString() + "]" : 
                                                       "[" + ParentCostCentre + "]"), MyDORVOTRO_Tools.ErrorCommand,
                                                ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                                GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting");
                    return false;
                }
            }
            FillParentProperties();
            return true;
        } // End function PrepareNewProperties
            
        /// <summary>
        /// Copies the fields into the loaded row. The row must exist, otherwise Rows[0] throws an
        /// IndexOutOfRangeException.
        /// </summary>
        private void SetProperties()
        {
            DataTable_.Rows[0]["Comment"] = CostCentreComment;
            DataTable_.Rows[0]["Name"] = CostCentreName;
            DataTable_.Rows[0]["ParentID"] = CostCentreParentID;
            DataTable_.Rows[0]["Address"] = Address;
            // A group, sale price type or city ID of 0 is stored as DBNull, whereas a ParentID of
            // 0 is stored as 0.
            if (CostCentreGroupID == 0)
            {
                DataTable_.Rows[0]["OA_CostCentreGroupID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["OA_CostCentreGroupID"] = CostCentreGroupID;
            }
            if (_OA_SalePriceTypesID > 0)
            { 
                DataTable_.Rows[0]["OA_SalePriceTypesID"] = _OA_SalePriceTypesID;
            }
            else
            {
                DataTable_.Rows[0]["OA_SalePriceTypesID"] = DBNull.Value;
            }
            if (OA_CityID > 0)
            {
                DataTable_.Rows[0]["OA_CityID"] = OA_CityID;
            }
            else
            {
                DataTable_.Rows[0]["OA_CityID"] = DBNull.Value;
            }
            DataTable_.Rows[0]["Zip"] = Zip;
        } // End function SetProperties

        /// <summary>
        /// Saves the loaded or new record and needs a prior Get, GetByID or AddNew. Permission
        /// checks and validation run before the transaction opens, so those failures return false
        /// without starting one.
        /// </summary>
        public bool Update()
        {
            // Runs first so that IsActionEnable checks the row with the pending values.
            SetProperties();
            // Check for update
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }
            // Enforces a unique name and a valid parent before any write.
            if (!CheckProperties(UpdateAction))
            {
                return false;
            }
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection,
                                                ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, 
                                                ActiveDatabase.CommandTimeout);
            // Check for View Permission  
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
            // Update tables
            bool Rollback = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Name", MySaveDataToDatabase, 
                                                    WorkingDataTable, ActiveDatabase.DBCeConnection,
                                                    ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, 
                                                    ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, 
                                                    ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);
            // Set Level and Leaf property in parent and self records
            if (Rollback)
            {
                // Using of MyDORVOTRO_Tools.ErrorCommand and MyDORVOTRO_Tools.ErrorDescription
                Rollback = MyDORVOTRO_Tools.SetLeafAndLevelProperties(TableName, IDFieldName, _ID, CostCentreParentID, 
                                                                    PreviousParentID,
                                                                    ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans,
                                                                    ActiveDatabase.DBConnection, ActiveDatabase.oTrans,
                                                                    ActiveDatabase.CommandTimeout);
            }
            // A failure in either the save or the leaf and level step rolls everything back. The
            // error is reported with the RecordVisualizer prefix, so the message names the record.
            if (!Rollback)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription,
                                        MyDORVOTRO_Tools.ErrorCommand,
                                        ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                        GetType().Name, "Update", "DORVOTRO_Administrate");
                return false;
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans,
                                                ref ActiveDatabase.oTrans);
            // Takes _ID from the key column of the saved row, so ID matches the row as saved.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());
            return true;
        } // End Property Update
        
        /// <summary>
        /// For ID 12 named "Sales" this returns "OA_CostCentreID=12 [Sales]" followed by a newline.
        /// </summary>
        private string RecordVisualizer()
        {
            return IDFieldName + "=" + _ID.ToString() + " [" + CostCentreName + "]" + '\n'; ;
        }

        /// <summary>
        /// Reloads the record by ID with the Delete action, so no prior Get is needed. It skips
        /// CheckProperties and the leaf and level update, and deletes only records that have no
        /// children.
        /// </summary>
        public bool Delete(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            // No row with this ID returns false.
            if (!GetProperties(ActionTypeENUM.ActionType_Delete, GetValueByID: true))
            { //we should have only one record!
                return false;
            }
            UpdateAction = ActionTypeENUM.ActionType_Delete;
            // Check for deleting
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }
            // Checked before the transaction opens, so a record with children never starts one.
            if (!CheckSubAccountExistance())
            {
                return false;
            }
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition,
                                                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, 
                                                ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans,
                                                ActiveDatabase.CommandTimeout);
            // Try to delete
            bool Rollback = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Name",
                                                    MySaveDataToDatabase, WorkingDataTable,
                                                    ActiveDatabase.DBCeConnection,
                                                    ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection,
                                                    ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout,
                                                    ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, 
                                                    GetType().Name);
            // A true result means the delete succeeded; false rolls back and records the helper's
            // error.
            if (!Rollback)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, 
                                        ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                        GetType().Name, "RealDelete", "DORVOTRO_Administrate");
                return false;
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans,
                                                ref ActiveDatabase.oTrans);
            return true;
        } // End function Delete

        /// <summary>
        /// The parameter shadows the UpdateAction field. Checks run in this order: name uniqueness,
        /// not being its own parent, and, on Update only, not being placed under its own
        /// descendant.
        /// </summary>
        private bool CheckProperties(ActionTypeENUM UpdateAction)
        {
            // Uniqueness is skipped for deletes.
            if (UpdateAction != ActionTypeENUM.ActionType_Delete)
            {
                // Name must be unique
                string IDString = MyDORVOTRO_Tools.GetValue("SELECT [OA_CostCentreID] FROM [OA_CostCentre] WHERE [Name]=N'" +
                                                        CostCentreName.Replace("'", "''") + "' AND " + IDFieldName + "<>" + ID,
                                                        ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, 
                                                        ActiveDatabase.CommandTimeout,
                                                        ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                // The query excludes the record's own key. For a new record (ID 0) named "Sales",
                // any existing "Sales" row blocks the save with error 51130 and its ID is shown. A
                // record with ID 12 may keep its own name.
                if (IDString != "")
                { // name is taken
                    ActiveDatabase.ErrorAdd(51130, "", "<T>Name</T> [" + CostCentreName + "]" +
                                            "\n" + "OA_CostCentreID [" + IDString + "]",
                                        "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                        GetType().Name, "CheckProperties", "DORVOTRO_Accounting");
                    return false;
                }
            }
            // Check for parent ID (CostCentreParentID must be different from ID)
            if (!CheckParent())
            {
                return false;
            }
            // Only an existing record can have descendants, so inserts skip this walk.
            if (UpdateAction == ActionTypeENUM.ActionType_Update)
            {
                // Check for parent ID (New parent can not be a descendant)
                if (!CheckParentInProgeny())
                {
                    return false;
                }
            }
            return true;
        } // End function CheckProperties
        
        /// <summary>
        /// Asks the helper whether the chosen parent lies among the descendants of this record, and
        /// records error 51006 when it does.
        /// </summary>
        private bool CheckParentInProgeny()
        {
            if (MyDORVOTRO_Tools.ExistsIDInProgeny(CostCentreParentID, TableName, IDFieldName, _ID,
                                                ActiveDatabase.DBCeConnection,
                                                ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection,
                                                ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(51006, "", "<T>Parent can not be descendant!</T>" + "\n" +
                                        "<T>Parent ID</T> " + CostCentreParentID.ToString() + "\n" +
                                        "<T>CostCentre</T> " + "[" + CostCentreName + "]", "",
                                    ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                    GetType().Name, "CheckParentInProgeny", "DORVOTRO_Accounting");
                return false;
            }
            return true;
        } // End function CheckParentInProgeny
        
        private bool CheckParent()
        {
            // The _ID > 0 condition lets a new root through, since its ID and parent are both 0.
            // An existing record 12 with parent 12 fails with error 51008.
            if (CostCentreParentID == ID && _ID > 0)
            {
                ActiveDatabase.ErrorAdd(51008, "", "<T>Parent can not be itself.</T>" + "\n" +
                                        " ID = " + _ID + " ,  ParentID = " + CostCentreParentID + " ", "",
                                    ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                        GetType().Name, "CheckParent", "DORVOTRO_Accounting");
                return false;
            }
            return true;
        } // End function CheckParent

        /// <summary>
        /// Two query forms, one for the compact edition and one for SQL Server; each yields "1"
        /// when any row has ParentID equal to this record's ID.
        /// </summary>
        private bool CheckSubAccountExistance()
        {
            string IDString;
            if (ActiveDatabase.isDBCompactEdition)
            {
                IDString = MyDORVOTRO_Tools.GetValue("1", TableName, " [ParentID] =" + _ID, ActiveDatabase.DBCeConnection, 
                                                ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
            }
            else
            {
                IDString = MyDORVOTRO_Tools.GetValue(" IF EXISTS(SELECT * FROM " + TableName + " WHERE [ParentID] =" + _ID + " ) SELECT 1 ELSE SELECT 0",
                                                 ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans);
            }
            // Only "1" blocks the delete. The SQL Server form returns "0" when there are no
            // children, and any value other than "1" lets the delete continue.
            if (IDString == "1")
            {  //There is child accounts
                ActiveDatabase.ErrorAdd(51015, "", "[" + CostCentreName.Trim() + "] <T>Cost Centre has sub CostCentre(s).</T>" +
                                        "\n" + "<T>First delete sub CostCentre(s).</T>", "",
                                    ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                    GetType().Name, "CheckSubAccountExistance", "DORVOTRO_Accounting");
                return false;
            }
            return true;
        } // End function CheckSubAccountExistance

        #endregion
    }
}
