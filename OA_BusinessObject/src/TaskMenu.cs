/*
 * Loads, creates, edits and deletes one entry of a menu tree stored in OA_TaskMenu, and builds the
 * menu list a user may see. All database work goes through the DORVOTRO_Tools helper and the
 * DataBase object passed in. Get or AddNew reads the record, its parent and, for Get, its macro
 * into WorkingDataTable and copies them into the public fields. Update then writes those fields
 * back into the same row, checks permissions and parent rules, and saves inside a transaction.
 * Delete loads first and refuses entries that still have children, and ListFillData with
 * ListRefresh reads the list and prunes entries disabled for the user.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.IO;
using System.Reflection;
using System.Linq;
using GalmeBex;
namespace OA_BusinessObject
{
    /// <summary>
    /// Exposed to COM. One instance holds one record at a time, and its public fields are that
    /// record's editable values.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class TaskMenu
    {
        #region Declaration
        /// <summary>
        /// Runs every read, save and transaction. After a failed call, its ErrorNumber,
        /// ErrorDescription and ErrorCommand are copied into the error log.
        /// </summary>
        private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
        /// <summary>
        /// Set by Get, AddNew, Delete and ListFillData. Update and UpdateTreeStructure use
        /// whichever database was set last, so one of those calls must come first.
        /// </summary>
        private DataBase ActiveDatabase;
        /// <summary>
        /// Get sets this to Update, AddNew to Addnew and Delete to Delete. Update casts it to int
        /// as the action handed to the save.
        /// </summary>
        public ActionTypeENUM UpdateAction;
        /// <summary>
        /// Key of the current record, 0 for a new entry until Update saves it.
        /// </summary>
        private int _ID;
        /// <summary>
        /// A value of 0 means top level, and CheckParent accepts 0 without looking it up.
        /// FillParentProperties overwrites it with the ID of the parent row actually found, or with
        /// 0.
        /// </summary>
        public int ParentID;
        public string Parent;
        public string ParentGUID;
        public string ParentFormName;
        public int SequenceNumber;
        public string MenuText;
        public string DLL;
        public string FormName;
        public string View;
        public string Macro;
        public int MacroType;
        public int OA_MacrosID;
        public string GUID;
        public byte[] Image;
        public bool _IsDefault;
        public int OA_StylesID;
        /// <summary>
        /// Set only when an existing record is loaded. It is passed with the new ParentID to
        /// SetLeafAndLevelProperties after a save.
        /// </summary>
        public int PreviousParentID;
        /// <summary>
        /// Filled by DB_BeginTransaction and handed back to the matching commit or rollback call.
        /// </summary>
        private bool IsExternalDBTransaction;
        /// <summary>
        /// Record table of the last load; row 0 is the record that Update writes the public fields
        /// into.
        /// </summary>
        private DataTable DataTable_ = new DataTable();
        /// <summary>
        /// Parent row of the last load; it is empty for a top-level entry.
        /// </summary>
        private DataTable ParentDataTable_ = new DataTable();
        /// <summary>
        /// List query definitions, kept between ListFillData and ListRefresh so a refresh can reuse
        /// them with a new filter or sort.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private DataTable[] WorkingDataTableForList;
        /// <summary>
        /// Adapters passed by ref to the list read, so the helper can create or reuse them across
        /// refreshes.
        /// </summary>
        private SqlDataAdapter DBSqlDataAdapter;
        private SqlCeDataAdapter DBCeSqlCeDataAdapter;
        /// <summary>
        /// Single-record queries: index 0 is the record itself, index 1 its parent and, after Get,
        /// index 2 its macro. WorkingDataTable holds the matching results.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        private DataTable[] WorkingDataTable;
        public string ViewName = "ViewOA_TaskMenu";
        public string TableName = "OA_TaskMenu";
        public string IDFieldName = "OA_TaskMenuID";

        /// <summary>
        /// Loaded from the row's IsDefault column. When it is true, Update and Delete are refused
        /// unless EnableProgramming is on.
        /// </summary>
        public bool IsDefault { get { return _IsDefault; } }

        #endregion
        #region List

        /// <summary>
        /// The success flag from ListFillData is dropped, so a failure shows only in
        /// ActiveDatabase's error log. The caller still gets a table, which may be empty.
        /// </summary>
        public DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            var ListDataTable = new DataTable();
            ListFillData(pActiveDataBase, ref ListDataTable, SELECT_TOP_RecordsCount, Filter_String, SORT_String);
            return ListDataTable;
        }

        /// <summary>
        /// Builds two list queries: entry 0 reads the view, optionally limited to a TOP count, and
        /// entry 1 reads the disable list. It then runs ListRefresh.
        /// </summary>
        public bool ListFillData(DataBase pActiveDatabase, ref DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            ActiveDatabase = pActiveDatabase;
            MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[2];
            WorkingDataTableForList = new DataTable[2];
            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
            // Selects disable rows for the current user or for any department in
            // DepartmentAncestryIDs. That text is pasted into IN(...), so it must be a non-empty
            // comma-separated list of numbers for the query to parse.
            MySaveDataToDatabaseForList[1].SQL_SELECT_String = "Select * FROM [OA_MenuDesable] WHERE [OA_UsersID]=" + pActiveDatabase.OA_UsersID +
                                                               " OR [OA_DepartmentsID] IN(" +
                                                               pActiveDatabase.DepartmentAncestryIDs + ")";
            return ListRefresh(ref ListDataTable, Filter_String, SORT_String);
        }

        /// <summary>
        /// Can be called again after ListFillData with a new filter or sort. It reads both queries
        /// and, on success, replaces ListDataTable with the view result.
        /// </summary>
        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String)
        {
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;
            // An unreadable view still gets queried, but with "1=2", so the caller receives the
            // columns and no rows.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }
            else
            {
                // GetViewPermission combines the caller's filter with the user's row permissions
                // into the WHERE text.
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String, -1);
            }

            if (
                !MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList,
                    ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans,
                    ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans,
                    ActiveDatabase.CommandTimeout))
            {
                // On failure the error is logged, and the read is repeated with "1=2" and no sort.
                // The caller then still gets an empty table with the columns, and the try swallows
                // the case where that second read left nothing usable.
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription,
                    MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                    Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh",
                    "DorvotroAccountingDemo");
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList,
                    ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans,
                    ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans,
                    ActiveDatabase.CommandTimeout);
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

            // Administrators see every entry. Other users lose each entry whose GUID is in the
            // disable list, together with all its descendants.
            if (!ActiveDatabase.UserIsAdministrator && WorkingDataTableForList[1].Rows.Count > 0)
            {
                RemoveNotPermittedMenuItems(ref ListDataTable, WorkingDataTableForList[1]);
            }
            return true;
        }

        /// <summary>
        /// Rows are only marked Deleted during the loop, so row indexes stay stable; AcceptChanges
        /// then removes them. Example: if entry A with ID 5 is disabled, A and every row with
        /// ParentID 5, and their children in turn, are removed. FindInDataTable returns -1 when the
        /// GUID is not in the disable list.
        /// </summary>
        private void RemoveNotPermittedMenuItems(ref DataTable ListDataTable, DataTable MenuDesable)
        {

            for (int i = 0; i < ListDataTable.Rows.Count; i++)
            {
                // Rows already deleted as descendants of an earlier match are skipped, because
                // reading a field of a deleted DataRow throws.
                if (ListDataTable.Rows[i].RowState != DataRowState.Deleted)
                {
                    int index = MyDORVOTRO_Tools.FindInDataTable(MenuDesable, "GUID", ListDataTable.Rows[i]["GUID"].ToString(), 0, false);
                    if (index != -1)
                    {
                        var MyRow = ListDataTable.Rows[i];
                        DetelMenuRecord(ref ListDataTable, MyRow);
                    }
                }
            }
            ListDataTable.AcceptChanges();
        }

        /// <summary>
        /// Depth first: every child found through ParentID is deleted before the row itself. For
        /// example, the filter "ParentID='5'" selects the direct children of ID 5, and each of
        /// those recurses in turn.
        /// </summary>
        private void DetelMenuRecord(ref DataTable ListDataTable, DataRow TaskDTRow)
        {
            string MyID = TaskDTRow[IDFieldName].ToString();
            var SubMenuDTRows = ListDataTable.Select("ParentID='" + MyID + "'");
            for (int j = 0; j < SubMenuDTRows.Length; j++)
            {
                var SubMenu = SubMenuDTRows[j];
                if (SubMenu.RowState != DataRowState.Deleted)
                {
                    DetelMenuRecord(ref ListDataTable, SubMenu);
                }
            }
            if (TaskDTRow.RowState != DataRowState.Deleted)
            {
                TaskDTRow.Delete();
            }
        }

        /// <summary>
        /// Re-reads the single row with this ID from the view into an existing list table. It uses
        /// the database passed in, which shadows the field, so the object's ActiveDatabase is left
        /// unchanged.
        /// </summary>
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, int ID_Values)
        {
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }

        #endregion
        #region Get

        /// <summary>
        /// Get(0) returns true without reading or clearing anything, so only a nonzero ID loads a
        /// record.
        /// </summary>
        public bool Get(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;

            if (_ID == 0)
            {
                return true;
            }
            return GetProperties(ActionTypeENUM.ActionType_Update, true);
        }

        /// <summary>
        /// Clears the fields and returns false, without an error entry, when the view is
        /// unreadable. It then reads the record, its parent and its macro, selecting the record by
        /// _ID or, when GetValueByID is false, by the GUID held in ParentGUID. Only entry 0 is left
        /// updatable, with ViewForPermission set for later permission checks.
        /// </summary>
        private bool GetProperties(ActionTypeENUM pUpdateAction, bool GetValueByID)
        {
            UpdateAction = pUpdateAction;
            ClearPublicVariables();

            if (!ActiveDatabase.IsTableReadable(TableName, ViewName)) { return false; }

            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[3];
            WorkingDataTable = new DataTable[3];

            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            if (GetValueByID)
            {
                // Example: _ID 12 gives "WHERE OA_TaskMenuID = 12".
                MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            }
            else
            {
                // The GUID text goes through GetStringValue and into an N'...' Unicode literal.
                MySaveDataToDatabase[0].WHERE_String = "WHERE [GUID] =N'" + MyDORVOTRO_Tools.GetStringValue(ParentGUID) + "'";
            }
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            MySaveDataToDatabase[1].TableIsNotForUpdate = true;
            MySaveDataToDatabase[1].TableName = TableName;
            MySaveDataToDatabase[1].ID_FieldName = IDFieldName;
            // Example: for _ID 12 this becomes "WHERE OA_TaskMenuID IN (SELECT ParentID FROM
            // OA_TaskMenu WHERE OA_TaskMenuID=12)". That returns the parent row, or no row for a
            // top-level entry with ParentID 0.
            MySaveDataToDatabase[1].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT ParentID FROM " + TableName;
            if (GetValueByID)
            {
                MySaveDataToDatabase[1].WHERE_String = MySaveDataToDatabase[1].WHERE_String + " WHERE " + IDFieldName + "=" + _ID + ")";
            }
            else
            {
                MySaveDataToDatabase[1].WHERE_String = MySaveDataToDatabase[1].WHERE_String + " WHERE [GUID]=N'" + MyDORVOTRO_Tools.GetStringValue(ParentGUID) + "')";
            }


            MySaveDataToDatabase[2].TableIsNotForUpdate = true;
            MySaveDataToDatabase[2].TableName = "OA_Macros";
            MySaveDataToDatabase[2].ID_FieldName = "OA_MacrosID";
            // The same subquery pattern fetches the OA_Macros row the entry points to, and no row
            // when its OA_MacrosID is NULL.
            MySaveDataToDatabase[2].WHERE_String = "WHERE OA_MacrosID IN (SELECT OA_MacrosID FROM " + TableName;
            if (GetValueByID)
            {
                MySaveDataToDatabase[2].WHERE_String = MySaveDataToDatabase[2].WHERE_String + " WHERE " + IDFieldName + "=" + _ID + ")";
            }
            else
            {
                MySaveDataToDatabase[2].WHERE_String = MySaveDataToDatabase[2].WHERE_String + " WHERE [GUID]=N'" + MyDORVOTRO_Tools.GetStringValue(ParentGUID) + "')";
            }

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DorvotroAccountingDemo");
                return false;
            }

            if (WorkingDataTable == null)
            {
                CanNotGetPropertyInfo(MySaveDataToDatabase[0].WHERE_String);
                return false;
            }
            // A missing or hidden record returns false here without logging an error.
            if (WorkingDataTable[0].Rows.Count == 0)
            {
                return false;
            }
            // These two tables are kept for later. Update writes into DataTable_ row 0, and
            // FillParentProperties reads ParentDataTable_.
            DataTable_ = WorkingDataTable[0];
            ParentDataTable_ = WorkingDataTable[1];
            if ((UpdateAction != ActionTypeENUM.ActionType_Addnew) && (DataTable_.Rows.Count == 0))
            {
                ActiveDatabase.ErrorAdd(51051, "", GetValueByID ? IDFieldName + " = " + _ID : "[GUID]=" + MyDORVOTRO_Tools.GetStringValue(ParentGUID), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                return false;
            }
            if (DataTable_.Rows.Count >= 0)
            {
                SetProperties();
            }
            return true;
        }

        /// <summary>
        /// Copies row 0 into the fields, trimming text. ParentID uses int.Parse, so the column must
        /// hold a number, which is 0 for top level, or this throws. Macro and MacroType are filled
        /// only when the macro row exists, and Image only when the column is not DBNull; otherwise
        /// they keep the empty values set by ClearPublicVariables.
        /// </summary>
        private bool SetProperties()
        {
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_TaskMenuID"].ToString().Trim());
            ParentID = int.Parse(DataTable_.Rows[0]["ParentID"].ToString().Trim());
            // The loaded parent is kept so that a later Update can pass both the old and the new
            // parent to SetLeafAndLevelProperties.
            PreviousParentID = ParentID;

            MenuText = DataTable_.Rows[0]["MenuText"].ToString().Trim();
            DLL = DataTable_.Rows[0]["DLL"].ToString().Trim();
            FormName = DataTable_.Rows[0]["FormName"].ToString().Trim();
            OA_MacrosID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_MacrosID"].ToString());
            if (WorkingDataTable[2].Rows.Count > 0)
            {
                Macro = WorkingDataTable[2].Rows[0]["Name"].ToString().Trim();
                MacroType = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[2].Rows[0]["MacroType"].ToString());
            }
            GUID = DataTable_.Rows[0]["GUID"].ToString().Trim();
            SequenceNumber = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["SequenceNumber"].ToString());
            if (!DBNull.Value.Equals(DataTable_.Rows[0]["Image"]))
            {
                Image = (byte[])DataTable_.Rows[0]["Image"];
            }
            _IsDefault = MyDORVOTRO_Tools.GetBooleanValue(DataTable_.Rows[0]["IsDefault"].ToString());

            View = DataTable_.Rows[0]["ViewName"].ToString().Trim();
            OA_StylesID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[0].Rows[0]["OA_StylesID"].ToString());

            // Replaces ParentID with the ID of the parent row found, or 0 when no parent row was
            // read.
            FillParentProperties();
            return true;
        }

        /// <summary>
        /// Logs error 51020 with the WHERE text that found no record.
        /// </summary>
        private void CanNotGetPropertyInfo(string WHERE_String)
        {
            ActiveDatabase.ErrorAdd(51020, "", "[" + WHERE_String + "] <T>Record is not in table or user have no permissions to read this record.</T>", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DorvotroAccountingDemo");
        }

        #endregion
        #region PrepareNew
        /// <summary>
        /// Prepares a new entry under the parent with this GUID. The parent must exist, unless
        /// the GUID is empty.
        /// </summary>
        public bool AddNew(string pParentGUID, DataBase pActiveDataBase)
        {
            // The parent row is looked up by this GUID, and FillParentProperties then sets
            // ParentID from it.
            ParentGUID = pParentGUID;
            ActiveDatabase = pActiveDataBase;
            return PrepareNewProperties(false);
        }
        /// <summary>
        /// A ParentID of 0 or less is not looked up as an error, so the entry is prepared at top
        /// level.
        /// </summary>
        public bool AddNew(int pParentID, DataBase pActiveDataBase)
        {
            ParentID = pParentID;
            ActiveDatabase = pActiveDataBase;
            return PrepareNewProperties(true);
        }

        /// <summary>
        /// Clears the fields and reads two entries: entry 0 asks the record table for ID 0 rather
        /// than a real record, and entry 1 reads the requested parent by ID or GUID. A fresh GUID
        /// is assigned at the end.
        /// </summary>
        private bool PrepareNewProperties(bool GetByID)
        {
            UpdateAction = ActionTypeENUM.ActionType_Addnew;
            ClearPublicVariables();

            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[2];
            WorkingDataTable = new DataTable[2];

            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            MySaveDataToDatabase[1].TableIsNotForUpdate = true;
            MySaveDataToDatabase[1].TableName = TableName;
            MySaveDataToDatabase[1].ID_FieldName = IDFieldName;
            if (GetByID)
            {
                MySaveDataToDatabase[1].WHERE_String = "WHERE " + IDFieldName + "=" + ParentID;
            }
            else
            {
                MySaveDataToDatabase[1].WHERE_String = "WHERE [GUID]=N'" + MyDORVOTRO_Tools.GetStringValue(ParentGUID) + "'";
            }

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(0, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "PrepareNewProperties", "DorvotroAccountingDemo");
                return false;
            }
            DataTable_ = WorkingDataTable[0];
            ParentDataTable_ = WorkingDataTable[1];
            if (ParentDataTable_.Rows.Count == 0)
            {
                // A missing parent is an error only when one was actually requested, meaning a
                // positive ID or a non-empty parent GUID.
                if (GetByID && ParentID > 0 || !GetByID && !string.IsNullOrWhiteSpace(ParentGUID))
                {
                    // The log entry names the parent as it was requested, either by ID or by
                    // trimmed GUID.
                    ActiveDatabase.ErrorAdd(51001, "", (GetByID ? "ParentID :" + ParentID : "<T>Parent</T> :" + ParentGUID.Trim()) + "\n <T>Record does not exist in table.</T>[" + TableName + "]", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DorvotroAccountingDemo");
                    return false;
                }
            }
            // With no parent row this sets ParentID to 0. Example: AddNew(-3, db) logs nothing and
            // leaves ParentID 0.
            FillParentProperties();
            // The GUID cleared by ClearPublicVariables is replaced with a new one for the entry
            // being added.
            GUID = Guid.NewGuid().ToString();
            return true;
        }

        /// <summary>
        /// Resets the parent fields, then fills them from the first parent row if there is one. The
        /// ID column is read with int.Parse.
        /// </summary>
        private void FillParentProperties()
        {
            Parent = "";
            ParentFormName = "";
            ParentID = 0;
            if (ParentDataTable_.Rows.Count > 0)
            {
                Parent = ParentDataTable_.Rows[0]["MenuText"].ToString().Trim();
                ParentFormName = ParentDataTable_.Rows[0]["FormName"].ToString().Trim();
                ParentID = int.Parse(ParentDataTable_.Rows[0][IDFieldName].ToString());
            }
        }

        /// <summary>
        /// _ID is reset only for add-new, because Get and Delete set _ID before this runs and the
        /// WHERE clause built afterwards needs it. ParentID, ParentGUID, SequenceNumber,
        /// OA_StylesID and PreviousParentID are not touched, and AddNew relies on ParentID and
        /// ParentGUID surviving to find the parent.
        /// </summary>
        private void ClearPublicVariables()
        {
            if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
            {
                _ID = 0;
            }
            MenuText = "";
            DLL = "";
            FormName = "";
            Macro = "";
            GUID = "";
            Image = null;
            MacroType = 0;
            OA_MacrosID = 0;
            View = "";
            _IsDefault = false;
        }
        #endregion
        #region Update

        /// <summary>
        /// Runs in order: default-entry check, copy of the fields into row 0, action permission
        /// check on that row, parent checks, then the save and the leaf/level update in one
        /// transaction. Any failure after the transaction starts rolls back and logs the error
        /// prefixed with RecordVisualizer. A successful save commits.
        /// </summary>
        public bool Update()
        {
            if (!CheckEnableUpdateEnableProgramming())
            {
                return false;
            }
            // This overload copies the fields into DataTable_ row 0, unlike the two-argument one
            // that reads from the database. It must run before IsActionEnable, because that check
            // receives the row.
            GetProperties();
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }

            if (!CheckProperties(UpdateAction))
            {
                return false;
            }

            // The transaction spans both the save and SetLeafAndLevelProperties, so a failure in
            // either is rolled back together.
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            ActiveDatabase.SetViewPermissionForStruct((int)UpdateAction, MySaveDataToDatabase);
            bool ok = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase((int)UpdateAction, ref _ID, ParentID, "Name", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);
            if (ok)
            {
                // Runs only after a successful save, with the saved _ID, the new ParentID and the
                // PreviousParentID from load time.
                ok = MyDORVOTRO_Tools.SetLeafAndLevelProperties(TableName, IDFieldName, _ID, ParentID, PreviousParentID, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            }
            if (!ok)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "DBUpdateAction", "DORVOTRO_Administrate");
                return false;
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            // After the commit, _ID is taken from the key column of row 0.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());


            return true;
        }

        /// <summary>
        /// Saves a whole tree table through SaveTreeStructure, with the permission check done
        /// against the last loaded DataTable_. Null is passed for both transactions, so this call
        /// does not join ActiveDatabase's open transactions.
        /// </summary>
        public bool UpdateTreeStructure(DataTable pDatatable)
        {
            if (!ActiveDatabase.IsActionEnable(ActionTypeENUM.ActionType_Update, ViewName, TableName, DataTable_))
            {
                return false;
            }

            if (!MyDORVOTRO_Tools.SaveTreeStructure(pDatatable, TableName, IDFieldName, ActiveDatabase.DBCeConnection, null, ActiveDatabase.DBConnection, null, ActiveDatabase.CommandTimeout, ActiveDatabase.OA_UsersID, GetType().Name,
                    false))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "UpdateTreeStructure", "");
                return false;
            }
            return true;
        }
        #endregion
        #region Delete
        /// <summary>
        /// Loads the record with the Delete action first. An unreadable or missing record returns
        /// false before anything is deleted.
        /// </summary>
        public bool Delete(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            if (!GetProperties(ActionTypeENUM.ActionType_Delete, true))
            {
                return false;
            }

            return RealDelete();
        }

        /// <summary>
        /// Default entries may be changed or deleted only while EnableProgramming is on; otherwise
        /// error 51219 is logged. The IsDefault value comes from the last load, and AddNew clears
        /// it to false.
        /// </summary>
        private bool CheckEnableUpdateEnableProgramming(bool IsDelete = false)
        {
            var CanUpdate = true;
            if (!MyDORVOTRO_Tools.EnableProgramming && IsDefault)
            {
                CanUpdate = false;
            }
            if (!CanUpdate)
            {
                ActiveDatabase.ErrorAdd(51219, "", "", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Macros");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks run before the transaction: default entry, delete permission, then children. An
        /// entry with any child is refused, so a tree has to be deleted bottom-up. The save gets -1
        /// as the parent argument.
        /// </summary>
        private bool RealDelete()
        {
            if (!CheckEnableUpdateEnableProgramming(true))
            {
                return false;
            }
            UpdateAction = ActionTypeENUM.ActionType_Delete;
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }

            if (!CheckProgenyExistance())
            {
                return false;
            }
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            ActiveDatabase.SetViewPermissionForStruct((int)UpdateAction, MySaveDataToDatabase);
            bool ok = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase((int)UpdateAction, ref _ID, -1, "Name", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);
            if (!ok)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "RealDelete", "DORVOTRO_Administrate");
                return false;
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            return true;
        }

        /// <summary>
        /// Example: _ID 12 with MenuText "Reports" gives "OA_TaskMenuID=12 [Reports]\n".
        /// </summary>
        private string RecordVisualizer()
        {
            return IDFieldName + "=" + _ID + " [" + MenuText + "]\n";
        }
        #endregion
        #region CheckProperties

        /// <summary>
        /// Writes the public fields into DataTable_ row 0. A zero OA_MacrosID or OA_StylesID is
        /// stored as NULL rather than 0.
        /// </summary>
        private void GetProperties()
        {
            DataTable_.Rows[0]["MenuText"] = MenuText;
            DataTable_.Rows[0]["ParentID"] = ParentID;
            DataTable_.Rows[0]["DLL"] = DLL;
            DataTable_.Rows[0]["FormName"] = FormName;
            DataTable_.Rows[0]["ViewName"] = View;
            DataTable_.Rows[0]["GUID"] = GUID;
            DataTable_.Rows[0]["Image"] = Image;
            if (OA_MacrosID == 0)
            {
                DataTable_.Rows[0]["OA_MacrosID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["OA_MacrosID"] = OA_MacrosID;
            }

            if (OA_StylesID == 0)
            {
                DataTable_.Rows[0]["OA_StylesID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["OA_StylesID"] = OA_StylesID;
            }

            DataTable_.Rows[0]["SequenceNumber"] = SequenceNumber;

            // A new entry with no sequence given goes after its siblings. For example, if entries
            // under ParentID 4 reach SequenceNumber 7, the new entry gets 8.
            if (UpdateAction == ActionTypeENUM.ActionType_Addnew && SequenceNumber == 0)
            {
                string LastSequence = MyDORVOTRO_Tools.GetValue("SELECT MAX([SequenceNumber]) FROM [OA_TaskMenu] WHERE [ParentID]=" + ParentID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                int iLastSequence = MyDORVOTRO_Tools.GetIntValue(LastSequence);
                iLastSequence = iLastSequence + 1;
                DataTable_.Rows[0]["SequenceNumber"] = iLastSequence;

            }

        }

        /// <summary>
        /// Parent rules apply to every save. The descendant check runs only on Update, since a new
        /// entry has no descendants yet.
        /// </summary>
        private bool CheckProperties(ActionTypeENUM UpdateAction)
        {
            if (!CheckParent())
            {
                return false;
            }

            if (UpdateAction == ActionTypeENUM.ActionType_Update)
            {
                if (!CheckParentInProgeny()) { return false; }
            }

            return true;
        }

        /// <summary>
        /// Refuses to place an entry under one of its own descendants, which would make the tree a
        /// cycle, and logs error 51006.
        /// </summary>
        private bool CheckParentInProgeny()
        {
            if (MyDORVOTRO_Tools.ExistsIDInProgeny(ParentID, TableName, IDFieldName, _ID, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(51006, "", "<T>Parent can not be descendant!</T>" + "\n<T>Parent ID</T> " + ParentID + "\n<T>Parent</T> [" + Parent + "]", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DorvotroAccountingDemo");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rejects an entry set as its own parent (51008) and accepts ParentID 0 as top level. Any
        /// other parent must exist (51001), must not have MenuText exactly "-" (51100), must have
        /// no macro (51101) and must have FormOptionType 0 (51102).
        /// </summary>
        private bool CheckParent()
        {
            if (ParentID == _ID && _ID > 0)
            {
                ActiveDatabase.ErrorAdd(51008, "", "<T>Record can not be Parent for itself.</T>\n ID = " + _ID + " ,  ParentID = " + ParentID + " ", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DorvotroAccountingDemo");
                return false;
            }
            if (ParentID == 0)
            {
                return true;
            }

            var ParentDataTable = new DataTable();
            MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [MenuText],[OA_MacrosID],[FormOptionType] FROM " + TableName + " WHERE " + IDFieldName + "=" + ParentID, ParentDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            if (ParentDataTable.Rows.Count == 0)
            {
                ActiveDatabase.ErrorAdd(51001, "", "\n<T>Parent ID</T> " + ParentID, "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DorvotroAccountingDemo");
                return false;
            }
            if (ParentDataTable.Rows[0]["MenuText"].ToString() == "-")
            {
                ActiveDatabase.ErrorAdd(51100, "", "\n<T>Parent ID</T> " + ParentID, "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DorvotroAccountingDemo");
                return false;
            }
            // A NULL OA_MacrosID turns into an empty string through ToString, so only a parent
            // with a macro fails here.
            if (MyDORVOTRO_Tools.GetStringValue(ParentDataTable.Rows[0]["OA_MacrosID"].ToString()) != "")
            {
                ActiveDatabase.ErrorAdd(51101, "", "\n<T>Parent ID</T> " + ParentID, "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DorvotroAccountingDemo");
                return false;
            }
            if (MyDORVOTRO_Tools.GetIntValue(ParentDataTable.Rows[0]["FormOptionType"].ToString()) != 0)
            {
                ActiveDatabase.ErrorAdd(51102, "", "\n<T>Parent ID</T> " + ParentID, "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DorvotroAccountingDemo");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses a plain SELECT on SQL Server Compact and IF EXISTS returning 1 or 0 on SQL Server.
        /// Only the text "1" counts as having children.
        /// </summary>
        private bool CheckProgenyExistance()
        {
            string HasProgeny;
            if (ActiveDatabase.isDBCompactEdition)
            {
                HasProgeny = MyDORVOTRO_Tools.GetValue("SELECT 1 FROM " + TableName + " WHERE [ParentID] =" + _ID, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
            }
            else
            {
                HasProgeny = MyDORVOTRO_Tools.GetValue(" IF EXISTS(SELECT * FROM " + TableName + " WHERE [ParentID] =" + _ID + " ) SELECT 1 ELSE SELECT 0", ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans);
            }

            if (HasProgeny == "1")
            {
                ActiveDatabase.ErrorAdd(51015, "", "[" + MenuText.Trim() + "] <T>Record has progeny records.</T>\n<T>First delete progeny records.</T>", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DorvotroAccountingDemo");
                return false;
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Key of the current record; it is 0 after AddNew until Update has saved the entry.
        /// </summary>
        public int ID
        {
            get { return _ID; }
        }
    }
}
