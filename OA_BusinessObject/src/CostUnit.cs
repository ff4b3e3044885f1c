/*
 * Loads, lists, creates, edits and deletes records of a tree of cost units, where each row points
 * to its parent through ParentID. The list path, ListFillData then ListRefresh, fills its own
 * arrays and adapters. The single-record path keeps separate arrays, so refreshing a list never
 * disturbs a record being edited. Get, GetByID or AddNew must run before Update, and Get or
 * GetByID before Delete is not needed because Delete loads the record itself. These calls fill
 * ActiveDatabase, DataTable_, the save structs and the parent row, and Update reads all of them.
 * Writes run inside a transaction that is rolled back if the save or the leaf/level recalculation
 * fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GalmeBex;

namespace OA_BusinessObject
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class CostUnit
    {

        private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();

        public string ViewName = "ViewOA_CostUnit";
        public string TableName = "OA_CostUnit";
        public string IDFieldName = "OA_CostUnitID";

        private DataBase ActiveDatabase;

        public ActionTypeENUM UpdateAction;
        private System.Data.DataTable DataTable_ = new System.Data.DataTable();
        private System.Data.DataTable ParentDataTable_ = new System.Data.DataTable();

        private int _ID;
        public int PreviousParentID;
        public string CostUnitComment;
        public int CostUnitParentID;
        private string _CostUnitName;
        public string CostUnitName
        {
            get { return _CostUnitName; }
            // Only whole occurrences of Environment.NewLine are removed; other line-break
            // characters that do not form that sequence stay, and assigning null throws a
            // NullReferenceException.
            set { _CostUnitName = value.Replace(System.Environment.NewLine, ""); }
        }
        public string ParentCostUnit;

        /// <summary>
        /// The list arrays are set up by ListFillData and reused by every later ListRefresh call.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;    //Data from DataBase
        private System.Data.DataTable[] WorkingDataTableForList;                     //Data in memory, only for not update-able data
        private System.Data.SqlClient.SqlDataAdapter DBSqlDataAdapter;          //For updating data: server
        private System.Data.SqlServerCe.SqlCeDataAdapter DBCeSqlCeDataAdapter; //For updating data: device

        /// <summary>
        /// Slot 0 is the editable cost-unit row and slot 1 its parent row, read-only; both are
        /// filled by GetProperties or PrepareNewProperties.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;    //Data from DataBase
        private System.Data.DataTable[] WorkingDataTable;                   //Data in memory, only for not update-able data

        /// <summary>
        /// Filled by DB_BeginTransaction and handed to commit or rollback, so begin and end of one
        /// save see the same value.
        /// </summary>
        private bool IsExternalDBTransaction = false;

        /// <summary>
        /// Returns the table even when loading fails. A failure shows only through the errors added
        /// to the database object, and the table is then blank or empty.
        /// </summary>
        public System.Data.DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            System.Data.DataTable Table_ = new System.Data.DataTable();
            ListFillData(pActiveDataBase, ref Table_, SELECT_TOP_RecordsCount, Filter_String, SORT_String);
            return Table_;
        }

        /// <summary>
        /// Stores the database as ActiveDatabase, which later single-record calls also use, and
        /// builds a one-slot read of the view. SELECT_TOP_RecordsCount stays in the struct for
        /// every refresh, while the WHERE text is rebuilt by ListRefresh.
        /// </summary>
        public bool ListFillData(DataBase pActiveDataBase, ref System.Data.DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            ActiveDatabase = pActiveDataBase;
            MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableForList = new System.Data.DataTable[1];
            MySaveDataToDatabaseForList[0].TableName = ViewName;                //Main data
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;          //It must be at least one field, no matter what it actually is
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;        
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

            return ListRefresh(ref ListDataTable, Filter_String, SORT_String);
        }

        /// <summary>
        /// Needs ListFillData first, because the list struct array is created there. Calling it
        /// alone on a fresh object fails on a null array.
        /// </summary>
        public bool ListRefresh(ref System.Data.DataTable ListDataTable, string Filter_String, string SORT_String)
        {
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;
            // When the view is not readable, the always-false condition 1=2 still returns the
            // columns but no rows.
            if (ActiveDatabase.IsTableReadable(TableName, ViewName) == false)
            {
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }
            else
            {
                // The caller's filter is passed through GetViewPermission, so the rows a user sees
                // are limited by that permission text rather than by the raw filter.
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String);
            }

            if (MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList,
                        ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans,
                        ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout) == false)
            {
                // After logging the failure, the read is repeated with 1=2 and no sort to obtain
                // an empty table. The result of that second read is not checked, and the method
                // returns false whatever it produced.
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting");

                MySaveDataToDatabaseForList[0].WHERE_String = "1=2"; //Get blank
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList,
                            ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans,
                            ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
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

        /// <summary>
        /// The ActiveDatabase and ViewName parameters hide the fields of the same names, so this
        /// works on the passed database and view. The key column is taken from the IDFieldName
        /// field.
        /// </summary>
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, System.Data.DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values,
                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }

        System.Data.DataTable DataTableForCheckProps = new System.Data.DataTable();

        /// <summary>
        /// Read-only from outside. It is set by Get and GetByID, reset to 0 by AddNew, and re-read
        /// from the saved row after Update commits.
        /// </summary>
        public int ID
        {
            get { return _ID; }
        }

        /// <summary>
        /// Looks the record up by name. The setter strips newlines, and GetProperties trims and
        /// quote-escapes the name before building the WHERE text.
        /// </summary>
        public bool Get(string pCostUnitName, DataBase pActiveDataBase)
        {
            CostUnitName = pCostUnitName;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, false);
        }

        /// <summary>
        /// Identical to GetByID: both load the record by key for editing.
        /// </summary>
        public bool Get(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, true);
        }
        public bool GetByID(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, true);
        }
        /// <summary>
        /// Also used by Delete with ActionType_Delete. It returns false without logging an error
        /// when the table is not readable or no row matches.
        /// </summary>
        private bool GetProperties(ActionTypeENUM pUpdateAction, bool GetValueByID)
        {
            UpdateAction = pUpdateAction;
            // Clears the name when loading by ID, or the ID when loading by name, so the other key
            // is taken from the row that is read.
            ClearPublicVariables(GetValueByID);

            //------------------------------------------------//
            if (ActiveDatabase.IsTableReadable(TableName, ViewName) == false)
            {
                return false;
            }

            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[2]; //First one is this working database, and other is parent which not for update
            WorkingDataTable = new System.Data.DataTable[2];

            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            if (GetValueByID)
            {
                MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            }
            else
            {
                // Quotes are doubled for the SQL literal, so a name of O'Brien becomes
                // N'O''Brien'.
                MySaveDataToDatabase[0].WHERE_String = "WHERE [Name]=N'" + CostUnitName.Trim().Replace("'", "''") + "'";
            }
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            MySaveDataToDatabase[1].TableIsNotForUpdate = true;
            MySaveDataToDatabase[1].TableName = TableName;
            MySaveDataToDatabase[1].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[1].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT ParentID FROM " + TableName;
            // With _ID = 7 the parent query reads: WHERE OA_CostUnitID IN (SELECT ParentID FROM
            // OA_CostUnit WHERE OA_CostUnitID=7). A lookup by name finds the record by name here
            // too.
            if (GetValueByID)
                MySaveDataToDatabase[1].WHERE_String = MySaveDataToDatabase[1].WHERE_String + " WHERE " + IDFieldName + "=" + _ID + ")";
            else
                MySaveDataToDatabase[1].WHERE_String = MySaveDataToDatabase[1].WHERE_String + " WHERE [Name]=N'" + CostUnitName.Trim().Replace("'", "''") + "')";

            if (MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout) == false)
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                return false;
            }

            DataTable_ = WorkingDataTable[0];
            ParentDataTable_ = WorkingDataTable[1];

            // Callers pass only Update or Delete, so an empty result ends here. Past this point at
            // least one row exists, and only the first one is read.
            if (UpdateAction != ActionTypeENUM.ActionType_Addnew && DataTable_.Rows.Count == 0)
            {
                return false;
            }

            if (DataTable_.Rows.Count >= 0)
            {
                _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
                // The stored ParentID is kept as PreviousParentID so that Update can pass both the
                // old and the new parent to SetLeafAndLevelProperties.
                PreviousParentID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["ParentID"].ToString());
                CostUnitComment = DataTable_.Rows[0]["Comment"].ToString().Trim();
                CostUnitParentID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["ParentID"].ToString());
                CostUnitName = DataTable_.Rows[0]["Name"].ToString().Trim();
            }
            // Replaces CostUnitParentID with the ID of the parent row actually found. If ParentID
            // was 7 but no row 7 exists, the unit ends up with parent 0 and an empty
            // ParentCostUnit.
            FillParentProperties();

            return true;
        }

        /// <summary>
        /// Resets both parent fields first, so a missing parent row leaves a top-level unit.
        /// int.Parse throws if the key text is not an integer.
        /// </summary>
        private void FillParentProperties()
        {
            ParentCostUnit = "";
            CostUnitParentID = 0;
            if (ParentDataTable_.Rows.Count > 0)
            {
                ParentCostUnit = ParentDataTable_.Rows[0]["Name"].ToString().Trim();
                CostUnitParentID = int.Parse(ParentDataTable_.Rows[0][IDFieldName].ToString());
            }
        }

        /// <summary>
        /// Unlike the ID overload, this path does not clear CostUnitName. A name set before the
        /// call stays on the new record.
        /// </summary>
        public bool AddNew(string pParentCostUnitName, DataBase pActiveDataBase)
        {
            ActiveDatabase = pActiveDataBase;
            ParentCostUnit = pParentCostUnitName;
            return PrepareNewProperties(false);
        }

        public bool AddNew(int pParentID, DataBase pActiveDataBase)
        {
            ActiveDatabase = pActiveDataBase;
            CostUnitParentID = pParentID;
            return PrepareNewProperties(true);
        }

        private void ClearPublicVariables(bool GetValueByID)
        {
            if (GetValueByID)
            {
                CostUnitName = "";
            }
            else
            {
                _ID = 0;
            }
            CostUnitComment = "";
        }
        private bool PrepareNewProperties(bool GetByID)
        {
            // PreviousParentID is not touched here, so on a fresh object it stays 0 when Update
            // recalculates leaf and level.
            UpdateAction = ActionTypeENUM.ActionType_Addnew;
            ClearPublicVariables(GetByID);
            _ID = 0;

            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[2]; //First one is this working database, and other is parent which not for update
            WorkingDataTable = new System.Data.DataTable[2];

            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            // Selects by ID 0 to get the table layout. SetProperties later writes into Rows[0] of
            // this table, so Update depends on the read leaving a row there.
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            MySaveDataToDatabase[1].TableIsNotForUpdate = true;
            MySaveDataToDatabase[1].TableName = TableName;
            MySaveDataToDatabase[1].ID_FieldName = IDFieldName;
            if (GetByID)
            {
                MySaveDataToDatabase[1].WHERE_String = "WHERE " + IDFieldName + "=" + CostUnitParentID;
            }
            else
            {
                // The parent name is quote-escaped but not trimmed here, unlike the record name in
                // GetProperties.
                MySaveDataToDatabase[1].WHERE_String = "WHERE [Name]=N'" + ParentCostUnit.Replace("'", "''") + "'";
            }

            if (MyDORVOTRO_Tools.ReadDataFromDatabase(0, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout) == false)
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting");
                return false;
            }

            DataTable_ = WorkingDataTable[0];
            ParentDataTable_ = WorkingDataTable[1];

            // A parent must exist only if one was requested, by an ID above 0 or a non-empty name.
            // Otherwise the unit is created at the top level. For example, AddNew(12, db) with no
            // row 12 adds error 51001 with the text "<T>Parent</T> ID [12]".
            if ((GetByID == true && CostUnitParentID > 0) || (GetByID == false && ParentCostUnit != ""))
            {
                if (ParentDataTable_.Rows.Count == 0)
                {
                    ActiveDatabase.ErrorAdd(51001, "", "<T>Parent</T>" + (GetByID == true ? " ID [" + CostUnitParentID + "]" : "[" + ParentCostUnit + "]"),
                        MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting");
                    return false;
                }
            }

            // On the by-name path this turns the parent name into CostUnitParentID. That is the
            // value SetProperties writes as ParentID.
            FillParentProperties();
            return true;
        }
        /// <summary>
        /// Copies the public fields into the first row. Update calls this before the permission
        /// check, so IsActionEnable sees the new values.
        /// </summary>
        private void SetProperties()
        {
            DataTable_.Rows[0]["Comment"] = CostUnitComment;
            DataTable_.Rows[0]["Name"] = CostUnitName;
            DataTable_.Rows[0]["ParentID"] = CostUnitParentID;
        }

        public bool Update()
        {
            SetProperties();

            if (ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_) == false)
            {
                return false;
            }

            if (CheckProperties(UpdateAction) == false)
            {
                return false;
            }

            // The transaction is opened only after the permission and property checks pass, so a
            // failed check leaves no transaction to close.
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            ActiveDatabase.SetViewPermissionForStruct((int)UpdateAction, MySaveDataToDatabase);
            // _ID is passed by ref, so the save can change it. The leaf/level step below uses its
            // value after the save.
            bool IsError = !MyDORVOTRO_Tools.SaveOneToManyDataToDatabase((int)UpdateAction, ref _ID, -1, "Name", MySaveDataToDatabase, WorkingDataTable,
                        ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name);

            if (IsError == false)
            {
                // Runs in the same transaction as the save, so a failure here also rolls back the
                // saved row.
                IsError = !MyDORVOTRO_Tools.SetLeafAndLevelProperties(TableName, IDFieldName, _ID, CostUnitParentID, PreviousParentID,
                    ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            }


            if (IsError)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                // The message starts with RecordVisualizer, for example "OA_CostUnitID=5
                // [Sales]\n", ahead of the tool's error text.
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "Update", "DORVOTRO_Administrate");
                return false;
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            // Re-reads the key from the saved row, so ID reflects what the save wrote.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());
            return true;
        }

        private String RecordVisualizer()
        {
            // Builds the record label used in error text, such as "OA_CostUnitID=5 [Sales]"
            // followed by a newline.
            return IDFieldName + "=" + _ID + " [" + CostUnitName + "]\n";
        }

        //---------------------------------------------------------------
        //---------------------------------------------------------------

        public bool Delete(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            // The license is checked before loading anything; when it is 0, error 51214 is logged
            // and nothing else runs.
            if (ActiveDatabase.LicenseManagerialAccounting == 0)
            {
                ActiveDatabase.ErrorAdd(51214, "", "You can not use this object.",
                   "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting");
                return false;
            }
            // Loads the row and its parent into the save structs, so that the delete below has the
            // row to remove.
            if (GetProperties(ActionTypeENUM.ActionType_Delete, true) == false)
            {
                return false;
            }
            UpdateAction = ActionTypeENUM.ActionType_Delete;
            if (ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_) == false)
            {
                return false;
            }
            // Refuses to delete a unit that still has children, before any transaction is opened.
            if (CheckSubAccountExistance() == false)
            {
                return false;
            }

            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            // Unlike Update, no leaf/level recalculation follows the delete.
            bool IsError = !MyDORVOTRO_Tools.SaveOneToManyDataToDatabase((int)UpdateAction, ref _ID, -1, "Name", MySaveDataToDatabase, WorkingDataTable,
                        ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name);

            if (IsError)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "RealDelete", "DORVOTRO_Administrate");
                return false;
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            return true;
        }

        //---------------------------------------------------------------
        private bool CheckProperties(ActionTypeENUM UpdateAction)
        {
            // Repeats the license check that Delete also performs, so Update stops with error
            // 51214 when the license is 0.
            if (ActiveDatabase.LicenseManagerialAccounting == 0)
            {
                ActiveDatabase.ErrorAdd(51214, "", "You can not use this object.",
                   "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting");
                return false;
            }

            if (UpdateAction != ActionTypeENUM.ActionType_Delete)
            {
                // Looks for another record with the same name, excluding this ID; an empty result
                // means no clash. For example, renaming record 5 to Sales while record 9 is
                // already Sales returns "9" and adds error 51132.
                string IDFound = MyDORVOTRO_Tools.GetValue("SELECT [OA_CostUnitID] FROM [OA_CostUnit] WHERE [Name]=N'" + CostUnitName.Replace("'", "''") + "' AND " + IDFieldName + "<>" + ID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
    
                if (IDFound != "")
                {
                    ActiveDatabase.ErrorAdd(51132, "", "<T>Name</T> [" + CostUnitName + "]\nOA_CostUnitID [" + IDFound + "]", "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties", "DORVOTRO_Accounting");
                    return false;
                }
            }

            // Runs for new and existing records alike; the progeny check below runs only for
            // updates.
            if (CheckParent() == false)
            {
                return false;
            }
            // Only an existing record can have descendants, so the cycle check is skipped for
            // ActionType_Addnew.
            if ((UpdateAction == ActionTypeENUM.ActionType_Update) && (CheckParentInProgeny() == false))
            {
                return false;
            }
            return true;
        }
        private bool CheckParentInProgeny()
        {
            // A true result means the chosen parent lies in this unit's own subtree. For example,
            // moving unit A under its child B would form a loop, so it is refused with error
            // 51006.
            if (MyDORVOTRO_Tools.ExistsIDInProgeny(CostUnitParentID, TableName, IDFieldName, ID,
                        ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout) == true)
            {
                ActiveDatabase.ErrorAdd(51006, "", "<T>Parent can not be descendant!</T>\n<T>Parent ID</T> " + CostUnitParentID + "\n<T>CostUnit</T> [" + CostUnitName + "]", "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties", "DORVOTRO_Accounting");
                return false;
            }
            return true;
        }
        private bool CheckParent()
        {
            // The ID > 0 condition stops a new record, whose ID and parent are both 0, from being
            // reported as its own parent.
            if ((CostUnitParentID == ID) && (ID > 0))
            {
                ActiveDatabase.ErrorAdd(51008, "", "<T>Parent can not be itself.</T>\n ID = " + _ID + " ,  ParentID = " + CostUnitParentID + " ", "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties", "DORVOTRO_Accounting");
                return false;
            }
            return true;
        }


        //For Cost Unit 
        private bool CheckSubAccountExistance()
        {
            String IsExistsSQL;
            // The two database kinds use different queries: the compact edition goes through a
            // GetValue overload, and SQL Server uses IF EXISTS that returns 1 or 0. Only the text
            // "1" counts as having children.
            if (ActiveDatabase.isDBCompactEdition)
            {
                IsExistsSQL = MyDORVOTRO_Tools.GetValue("1", TableName, " [ParentID] =" + _ID, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
            }
            else
            {
                IsExistsSQL = MyDORVOTRO_Tools.GetValue(" IF EXISTS(SELECT * FROM " + TableName + " WHERE [ParentID] =" + _ID + " ) SELECT 1 ELSE SELECT 0", ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans);
            }

            // Any other result, including an empty one, lets the delete go ahead.
            if (IsExistsSQL == "1")
            {
                ActiveDatabase.ErrorAdd(51015, "", "[" + CostUnitName.Trim() + "] <T>Cost Unit has sub CostUnit(s).</T>\n<T>First delete sub CostUnit(s).</T>", "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties", "DORVOTRO_Accounting");
                return false;
            }
            return true;
        }

    }
}
