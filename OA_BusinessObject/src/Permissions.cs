/*
 * Loads, edits and saves permission exceptions for one department or one user: disabled task-menu
 * items and macros, and denied read, insert, update or delete rights with XML conditions on views
 * and tables. ListFillData builds the four public lists with everything allowed, plus a
 * department-and-user tree for picking the target. Get fixes the target in OA_DepartmentsID or
 * OA_UsersID. It then overlays the target's own stored exceptions and those of ancestor
 * departments, stamping inherited ones so they stay locked. Set* methods toggle rows after the
 * administrator and own-department checks. Update* methods delete the target's stored rows and
 * re-insert only its own exceptions in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OA_BusinessObject
{
    /// <summary>
    /// Members read state left by earlier calls. ActiveDatabase and the four lists come from
    /// ListFillData, and the target IDs come from Get. So Set*, Update*, Restore* and the Check*
    /// helpers act on whatever target the last Get chose.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class Permissions
    {

        /// <summary>
        /// Every database read, write, transaction step and value conversion in this class goes
        /// through this single helper instance. After a failed ReadDataFromDatabase, its
        /// ErrorNumber, ErrorDescription and ErrorCommand are read to build the logged error, so
        /// those values must still come from the failed read when ErrorAdd runs.
        /// </summary>
        private GalmeBex.DORVOTRO_Tools MyDORVOTRO_Tools = new GalmeBex.DORVOTRO_Tools();
        /// <summary>
        /// Supplies DepartmentsDT through ListFillData, ordered by [Level]. ListRefresh relies on
        /// that order, so a parent department is already in the tree when its children are added.
        /// </summary>
        private Departments MyDepartments = new Departments();
        /// <summary>
        /// Supplies UsersDT with no filter and no sort. ListRefresh picks the users of each
        /// department with a DataTable.Select sorted by UserName.
        /// </summary>
        private Users MyUsers = new Users();

        /// <summary>
        /// Set by ListFillData and by Get, and used by nearly every member for connections,
        /// transactions, the command timeout, error logging and the department compared in
        /// CheckSameDeparmtment. Each database step branches on isDBCompactEdition between the
        /// SqlServerCe objects and the SqlClient objects, so both connection and transaction pairs
        /// travel together.
        /// </summary>
        DataBase ActiveDatabase;

        /// <summary>
        /// Passed by reference on each ReadDataFromDatabase call, so the helper can set them. They
        /// are kept as fields across ListRefresh calls rather than created per read.
        /// </summary>
        private System.Data.SqlClient.SqlDataAdapter DBSqlDataAdapter;
        private System.Data.SqlServerCe.SqlCeDataAdapter DBCeSqlCeDataAdapter;
        /// <summary>
        /// One-element read descriptor built by ListFillData: table name, ID field, ORDER BY and
        /// WHERE for the OA_MenuDesable read in ListRefresh. ListRefresh overwrites its WHERE with
        /// "1=2" on failure. That value stays in place for later ListRefresh calls until
        /// ListFillData rebuilds the array.
        /// </summary>
        private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        /// <summary>
        /// Receives the tables read through MySaveDataToDatabaseForList, index for index. Element 0
        /// becomes MenuDesableListDataTable or, on failure, the caller's list.
        /// </summary>
        private System.Data.DataTable[] WorkingDataTableForList;
        /// <summary>
        /// True when the caller supplied the transaction through an Update* overload, false for the
        /// parameterless overloads. It is passed by reference to DB_BeginTransaction and by value
        /// to commit and rollback. Restore* methods use whatever value the last Update* call left.
        /// </summary>
        private bool IsExternalDBTransaction;

        System.Data.DataTable DataTable_ = new System.Data.DataTable();
        System.Data.DataTable DepartmentsDT = new System.Data.DataTable();
        System.Data.DataTable UsersDT = new System.Data.DataTable();
        System.Data.DataTable ListDataTable = new System.Data.DataTable();     // Combined departments and users list
        System.Data.DataTable MenuDesableListDataTable = new System.Data.DataTable();     // OA_MenuDesable table from database

        /// <summary>
        /// Copy of ActiveDatabase.TaskMenu with two added columns. Enable is true when the item is
        /// allowed. DisableMenuFromParentDepartmentsID holds the ancestor department that disabled
        /// the item. Rows form a tree through OA_TaskMenuID and ParentID, and the Set* and Check*
        /// methods take row indexes into this table.
        /// </summary>
        public System.Data.DataTable TaskListDataTable = new System.Data.DataTable();
        /// <summary>
        /// Macro list loaded through Macros.ListFillData, with the same Enable and
        /// DisableMenuFromParentDepartmentsID columns. The tree runs through OA_MacrosID and
        /// ParentID, and stored exceptions are matched to rows by Name.
        /// </summary>
        public System.Data.DataTable MacroListDataTable = new System.Data.DataTable();
        /// <summary>
        /// Rows from OA_Views, plus the flag, XML and department columns added by
        /// ReadViewPermissions. GetViewFilters matches stored permissions to these rows by
        /// ViewName.
        /// </summary>
        public System.Data.DataTable ViewListDataTable = new System.Data.DataTable();
        /// <summary>
        /// Table list from DBTableNames, reduced to rows whose TABLE_TYPE contains "TABLE". Stored
        /// OA_TablePermissions rows are matched to it by TABLE_NAME.
        /// </summary>
        public System.Data.DataTable TableListDataTable = new System.Data.DataTable();

        /// <summary>
        /// Name and key field of the read described by MySaveDataToDatabaseForList. IDFieldName
        /// also names one column of the combined department-and-user list.
        /// </summary>
        public string ViewName = "OA_MenuDesable";
        public string TableName = "OA_MenuDesable";
        public string IDFieldName = "OA_MenuDesableID";

        /// <summary>
        /// The permission target. A value above zero in OA_DepartmentsID selects that department;
        /// otherwise OA_UsersID selects a user. The Get* methods set both, and every Update*,
        /// Restore* and Check* method builds its SQL from them, so Get must have run for the
        /// intended target first.
        /// </summary>
        public int OA_DepartmentsID;
        public int OA_UsersID;

        public DateTime? DateFrom;
        public DateTime? DateTo;

        public string Type;
        public string ProgPeriodSQLStart;
        public string ProgPeriodSQLEnd;
        public string Comment;
        public bool CanChangeOperationPeriod;

        public string DepartmentName;
        public int UserDepartmentsID;
        public string UserName;

        #region "List fill"

        /// <summary>
        /// Fill department or user list.
        /// </summary>
        /// <param name="pActiveDataBase">DateBase used to get data.</param>
        /// <param name="ListDataTable">Output List of departments and users.</param>
        /// <param name="FieldDescription">Current list field description. Current list may need some view XML_FIELD.</param>
        /// <returns>Return true on successfully completed operations.</returns>
        public bool ListFillData(DataBase pActiveDataBase, ref System.Data.DataTable ListDataTable, ref System.Data.DataTable FieldDescription)
        {
            // Storing the database here is required before ListRefresh, which reads ActiveDatabase
            // for every connection and error it uses.
            ActiveDatabase = pActiveDataBase;

            // Fresh one-element arrays are built on each call. This also resets any "1=2" filter
            // that a failed ListRefresh left behind.
            MySaveDataToDatabaseForList = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableForList = new System.Data.DataTable[1];

            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].ORDERBY_String = "";
            // An empty WHERE and ORDER BY read every OA_MenuDesable row, in the order the helper
            // returns them.
            MySaveDataToDatabaseForList[0].WHERE_String = "";

            return ListRefresh(ref ListDataTable, ref FieldDescription);
        }

        /// <summary>
        /// Fill department or user list.
        /// </summary>
        /// <param name="ListDataTable">Output List of departments and users.</param>
        /// <param name="FieldDescription">Current list field description. Current list may need some view XML_FIELD.</param>
        /// <returns>Return true on successfully completed operations.</returns>
        public bool ListRefresh(ref System.Data.DataTable ListDataTable, ref System.Data.DataTable FieldDescription)
        {
            int i;

            #region "Check Output table structure"

            // Create output table if needed
            if (ListDataTable.Columns.Count == 0)
            {
                // Columns are added only when the passed table has none, so a table reused across
                // refreshes keeps its layout. "ID" and "ParentID" are tree keys local to this
                // list. The database keys sit in OA_DepartmentsID and OA_UsersID, and the code
                // writes 0 into the key column that does not apply to the row.
                ListDataTable.Columns.Add("Department or user", typeof(string));
                ListDataTable.Columns.Add("ID", typeof(int));
                ListDataTable.Columns.Add("ParentID", typeof(int));
                ListDataTable.Columns.Add(IDFieldName, typeof(int));
                ListDataTable.Columns.Add("OA_DepartmentsID", typeof(int));
                ListDataTable.Columns.Add("OA_DepartmentParentID", typeof(int));
                ListDataTable.Columns.Add("OA_UsersID", typeof(int));
                ListDataTable.Columns.Add("Level", typeof(int));
            }
            
            #endregion
            

            // Task menu permission read.
            ReadTaskPermissions();

            // Macros permission read.
            ReadMacroPermissions();

            // Views permission read.
            ReadViewPermissions();

            // Tables permission read.
            ReadTablePermissions();
            
            #region "Read exists values for OA_MenuDesable table"

            // Collect parameters for reading data.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                // A failed read is logged with the helper's error details. The list is then
                // replaced by an empty result, and false is returned.
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber,
                                        "Can not get data!",
                                        MyDORVOTRO_Tools.ErrorDescription,
                                        MyDORVOTRO_Tools.ErrorCommand,
                                        OA_BusinessObject.ErrorTypeENUM.ErrorType_Error,
                                        System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                                        this.GetType().Name,
                                        "ListRefresh",
                                        "DORVOTRO_Accounting",
                                        0);

                // Return empty list if error occured.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                // WHERE 1=2 matches no row, so the repeated read yields the column layout with
                // zero rows.
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";

                // The outcome of this read is not checked. If it failed too, the assignment below
                // still runs, and the method returns false either way.
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                try
                {
                    // Through the ref parameter, this replaces the caller's table object with the
                    // helper's result table, not just its rows.
                    ListDataTable = WorkingDataTableForList[0];
                }
                catch { }
                return false;
            }

            // Element 0 holds the OA_MenuDesable rows from the successful read.
            MenuDesableListDataTable = WorkingDataTableForList[0];
            
            // Department list
            // As this departement list is filtered by user permissions appropriate records are not included, so this check will disable view.
            MyDepartments.ListFillData(ActiveDatabase, ref DepartmentsDT, 0, "", "[Level]");
            // A null or empty department list logs a permission error. The method then ends with
            // an empty list, built the same way as in the read-failure branch.
            if (DepartmentsDT == null || DepartmentsDT.Rows.Count == 0)
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber,
                                        "Department list is empty!",
                                        "Check user permissions.",
                                        "",
                                        OA_BusinessObject.ErrorTypeENUM.ErrorType_Permission,
                                        "OA_BusinessObject",
                                        "Permissions",
                                        "ListRefresh",
                                        "DORVOTRO_Accounting",
                                        0);

                // Return empty list if error occured.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                // Here the caller's list is replaced only when the empty read succeeds; otherwise
                // it keeps whatever it held.
                if (MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
                {
                    ListDataTable = WorkingDataTableForList[0];
                }

                return false;
            }

            // User list
            MyUsers.ListFillData(ActiveDatabase, ref UsersDT, 0, "", "");

            #endregion


            // A running row number shared by departments and users, so every row gets a distinct
            // ID in insertion order. Example: department A with users U1 and U2, then department
            // B, gives A=1, U1=2, U2=3, B=4.
            int ID = 0;

            // Clear removes rows but keeps columns, so the layout created above or on an earlier
            // call survives.
            ListDataTable.Clear();
            for (i = 0; i < DepartmentsDT.Rows.Count; i++)
            {
                // Add department
                ID = ID + 1;
                ListDataTable.Rows.Add();
                ListDataTable.Rows[ListDataTable.Rows.Count - 1]["ID"] = ID;
                ListDataTable.Rows[ListDataTable.Rows.Count - 1]["Department or user"] = DepartmentsDT.Rows[i]["Name"];
                ListDataTable.Rows[ListDataTable.Rows.Count - 1]["OA_DepartmentsID"] = DepartmentsDT.Rows[i]["OA_DepartmentsID"];
                ListDataTable.Rows[ListDataTable.Rows.Count - 1]["OA_UsersID"] = 0;

                int ParentID = 0;
                // Only a positive database ParentID is looked up. The parent must already be in
                // the list, which the [Level] ordering of DepartmentsDT arranges. If the parent is
                // not found, for example because it was filtered out, the department becomes a
                // root with ParentID 0.
                if (MyDORVOTRO_Tools.GetIntValue(DepartmentsDT.Rows[i]["ParentID"].ToString()) > 0)
                {
                    // FindInDataTable returns a row index in ListDataTable, or -1. The row index
                    // is then turned into that row's list ID.
                    ParentID = MyDORVOTRO_Tools.FindInDataTable(ListDataTable, "OA_DepartmentsID", DepartmentsDT.Rows[i]["ParentID"].ToString());
                    if (ParentID == -1)
                    {
                        ParentID = 0;
                    }
                    else
                    {
                        // Example: A (OA_DepartmentsID 10) was added as ID 1 with two users. B,
                        // with database ParentID 10, finds A at row 0 and gets ParentID 1, not 10.
                        ParentID = MyDORVOTRO_Tools.GetIntValue(ListDataTable.Rows[ParentID]["ID"].ToString());
                    }
                }
                ListDataTable.Rows[ListDataTable.Rows.Count - 1]["ParentID"] = ParentID;
                // The raw database parent is kept beside the list-local ParentID, so both
                // hierarchies are available to callers.
                ListDataTable.Rows[ListDataTable.Rows.Count - 1]["OA_DepartmentParentID"] = DepartmentsDT.Rows[i]["ParentID"];

                // Captured before the user loop raises ID, so every user row points at this
                // department's list ID. Users are chosen by a Select filter that compares
                // OA_DepartmentsID as text, sorted by UserName. Users whose department is not in
                // DepartmentsDT never appear.
                int ParentDepartmentID = ID;

                // Find all users in this department
                System.Data.DataRow[] SelectedUsers = UsersDT.Select("OA_DepartmentsID='" + DepartmentsDT.Rows[i]["OA_DepartmentsID"].ToString() + "'", "UserName ASC");

                // Add users that belongs to department
                for (int u = 0; u < SelectedUsers.Length; u++)
                {
                    // Add user
                    ID = ID + 1;
                    // User rows carry OA_DepartmentsID 0 and their own OA_UsersID, which tells a
                    // user row from a department row. OA_DepartmentParentID and Level are not set
                    // on them.
                    ListDataTable.Rows.Add();
                    ListDataTable.Rows[ListDataTable.Rows.Count - 1]["ID"] = ID;
                    ListDataTable.Rows[ListDataTable.Rows.Count - 1]["Department or user"] = SelectedUsers[u]["UserName"];
                    ListDataTable.Rows[ListDataTable.Rows.Count - 1]["OA_DepartmentsID"] = 0;
                    ListDataTable.Rows[ListDataTable.Rows.Count - 1]["OA_UsersID"] = SelectedUsers[u]["OA_UsersID"];
                    ListDataTable.Rows[ListDataTable.Rows.Count - 1]["ParentID"] = ParentDepartmentID;
                }
            }

            // AcceptChanges marks every built row unchanged, so the list starts with no pending
            // edits.
            ListDataTable.AcceptChanges();

            // Check preselected exceptions
            SetCheckBoxesForMenuPermissions();
            // These resets mark every task, macro, view and table as allowed and clear inherited
            // stamps. The target's real exceptions appear only after Get runs.
            SetCheckBoxesForMacroPermissions();
            SetCheckBoxesForViewPermissions();
            SetCheckBoxesForTablePermissions();

            // True means the OA_MenuDesable read succeeded and the department list was not empty.
            return true;
        }

        /// <summary>
        /// Copy gives this class its own DataTable with TaskMenu's structure and rows. The columns
        /// added here, and later edits, therefore do not reach ActiveDatabase.TaskMenu.
        /// </summary>
        private void ReadTaskPermissions()
        {
            // Get complete TaskMenu
            TaskListDataTable = ActiveDatabase.TaskMenu.Copy();

            // Add fields to the TaskMenu
            int ColumnIndex = MyDORVOTRO_Tools.GetColumnIndexInDatatable(TaskListDataTable, "Enable");
            // Columns are added only when missing, which keeps the method repeatable on a table
            // that already has them.
            if (ColumnIndex == -1)
            {
                TaskListDataTable.Columns.Add("Enable", typeof(bool));
            }

            ColumnIndex = MyDORVOTRO_Tools.GetColumnIndexInDatatable(TaskListDataTable, "DisableMenuFromParentDepartmentsID");
            if (ColumnIndex == -1)
            {
                // Stored as text. A positive value, read through GetIntValue, marks the row as
                // locked by that ancestor department.
                TaskListDataTable.Columns.Add("DisableMenuFromParentDepartmentsID", typeof(string));
            }
        }

        /// <summary>
        /// Loads every macro for department 0 with no filter, ordered by [Level] then
        /// [SequenceNumber], into MacroListDataTable. It then adds the same two editing columns as
        /// the task list.
        /// </summary>
        private void ReadMacroPermissions()
        {
            Macros MyMacros = new Macros();

            MyMacros.ListFillData(ActiveDatabase, ref MacroListDataTable, 0, "", "[Level],[SequenceNumber]");

            int ColumnIndex = MyDORVOTRO_Tools.GetColumnIndexInDatatable(MacroListDataTable, "Enable");
            if (ColumnIndex == -1)
            {
                MacroListDataTable.Columns.Add("Enable", typeof(bool));
            }

            ColumnIndex = MyDORVOTRO_Tools.GetColumnIndexInDatatable(MacroListDataTable, "DisableMenuFromParentDepartmentsID");
            if (ColumnIndex == -1)
            {
                MacroListDataTable.Columns.Add("DisableMenuFromParentDepartmentsID", typeof(string));
            }
        }

        /// <summary>
        /// Reads the description, view name, DLL and table name of every OA_Views row into
        /// ViewListDataTable. It then adds the flag, XML and ancestor-department columns that
        /// GetViewFilters and DBUpdateViewPermission read and write.
        /// </summary>
        private void ReadViewPermissions()
        {
            MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [Description],[ViewName],[DLL],[TableName] FROM [OA_Views]", ViewListDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

            #region "Add fields for ViewListDataTable"

            // These first columns are added with inline checks. The rest use AddFieldToDatatable,
            // which performs the same missing-column check.
            if (MyDORVOTRO_Tools.GetColumnIndexInDatatable(ViewListDataTable, "View name") == -1)
            {
                ViewListDataTable.Columns.Add("View name", typeof(string));
            }

            if (MyDORVOTRO_Tools.GetColumnIndexInDatatable(ViewListDataTable, "XML_WHERE") == -1)
            {
                ViewListDataTable.Columns.Add("XML_WHERE", typeof(string));
            }

            // Flag for department filter value
            if (MyDORVOTRO_Tools.GetColumnIndexInDatatable(ViewListDataTable, "Filter exists") == -1)
            {
                ViewListDataTable.Columns.Add("Filter exists", typeof(bool));
            }

            // Flag for parent department filter value
            if (MyDORVOTRO_Tools.GetColumnIndexInDatatable(ViewListDataTable, "Parent department filter exists") == -1)
            {
                ViewListDataTable.Columns.Add("Parent department filter exists", typeof(bool));
            }

            // Parent Department ID value
            if (MyDORVOTRO_Tools.GetColumnIndexInDatatable(ViewListDataTable, "ParentOA_DepartmentsID") == -1)
            {
                ViewListDataTable.Columns.Add("ParentOA_DepartmentsID", typeof(int));
            }
            // Allow flags start true after a reset. The three condition flags and their XML
            // columns hold the target's own conditions.
            AddFieldToDatatable(ViewListDataTable, "Read", typeof(bool));
            AddFieldToDatatable(ViewListDataTable, "Insert", typeof(bool));
            AddFieldToDatatable(ViewListDataTable, "Update", typeof(bool));
            AddFieldToDatatable(ViewListDataTable, "Delete", typeof(bool));
            AddFieldToDatatable(ViewListDataTable, "Insert condition", typeof(bool));
            AddFieldToDatatable(ViewListDataTable, "Update condition", typeof(bool));
            AddFieldToDatatable(ViewListDataTable, "Delete condition", typeof(bool));
            AddFieldToDatatable(ViewListDataTable, "Insert condition XML_WHERE", typeof(string));
            AddFieldToDatatable(ViewListDataTable, "Update condition XML_WHERE", typeof(string));
            AddFieldToDatatable(ViewListDataTable, "Delete condition XML_WHERE", typeof(string));
            // The Parent* columns record which ancestor department supplied an inherited denial or
            // condition; DBNull means none. The save code uses this to leave inherited denials out
            // of what it writes.
            AddFieldToDatatable(ViewListDataTable, "Parent read exists departmentsID", typeof(int));
            AddFieldToDatatable(ViewListDataTable, "Parent insert exists departmentsID", typeof(int));
            AddFieldToDatatable(ViewListDataTable, "Parent update exists departmentsID", typeof(int));
            AddFieldToDatatable(ViewListDataTable, "Parent delete exists departmentsID", typeof(int));
            AddFieldToDatatable(ViewListDataTable, "Parent insert condition departmentsID", typeof(int));
            AddFieldToDatatable(ViewListDataTable, "Parent update condition departmentsID", typeof(int));
            AddFieldToDatatable(ViewListDataTable, "Parent delete condition departmentsID", typeof(int));
            AddFieldToDatatable(ViewListDataTable, "Parent insert condition exists", typeof(bool));
            AddFieldToDatatable(ViewListDataTable, "Parent update condition exists", typeof(bool));
            AddFieldToDatatable(ViewListDataTable, "Parent delete condition exists", typeof(bool));
            #endregion
        }


        /// <summary>
        /// Replaces TableListDataTable with the helper's table list, which must offer TABLE_NAME
        /// and TABLE_TYPE columns. The former object is dropped rather than cleared.
        /// </summary>
        private void ReadTablePermissions()
        {
            // Get database tables
            TableListDataTable = MyDORVOTRO_Tools.DBTableNames(ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection);

            // Add fields to the table list
            AddFieldToDatatable(TableListDataTable, "Table name", typeof(string));
            // The table list gets the same allow, condition and Parent* columns as the view list,
            // apart from the view-only filter columns, so both sets of save code read identical
            // names.
            AddFieldToDatatable(TableListDataTable, "Read", typeof(bool));
            AddFieldToDatatable(TableListDataTable, "Insert", typeof(bool));
            AddFieldToDatatable(TableListDataTable, "Update", typeof(bool));
            AddFieldToDatatable(TableListDataTable, "Delete", typeof(bool));
            AddFieldToDatatable(TableListDataTable, "Insert condition", typeof(bool));
            AddFieldToDatatable(TableListDataTable, "Update condition", typeof(bool));
            AddFieldToDatatable(TableListDataTable, "Delete condition", typeof(bool));
            AddFieldToDatatable(TableListDataTable, "Insert condition XML_WHERE", typeof(string));
            AddFieldToDatatable(TableListDataTable, "Update condition XML_WHERE", typeof(string));
            AddFieldToDatatable(TableListDataTable, "Delete condition XML_WHERE", typeof(string));
            AddFieldToDatatable(TableListDataTable, "Parent read exists departmentsID", typeof(int));
            AddFieldToDatatable(TableListDataTable, "Parent insert exists departmentsID", typeof(int));
            AddFieldToDatatable(TableListDataTable, "Parent update exists departmentsID", typeof(int));
            AddFieldToDatatable(TableListDataTable, "Parent delete exists departmentsID", typeof(int));
            AddFieldToDatatable(TableListDataTable, "Parent insert condition departmentsID", typeof(int));
            AddFieldToDatatable(TableListDataTable, "Parent update condition departmentsID", typeof(int));
            AddFieldToDatatable(TableListDataTable, "Parent delete condition departmentsID", typeof(int));
            AddFieldToDatatable(TableListDataTable, "Parent insert condition exists", typeof(bool));
            AddFieldToDatatable(TableListDataTable, "Parent update condition exists", typeof(bool));
            AddFieldToDatatable(TableListDataTable, "Parent delete condition exists", typeof(bool));

            // Running the reset here removes every row that is not a table, so the list holds only
            // tables before ListRefresh resets it again.
            SetCheckBoxesForTablePermissions();
        }

        /// <summary>
        /// Adds a column only when GetColumnIndexInDatatable reports -1. Repeated refreshes
        /// therefore never try to add a duplicate name, which DataColumnCollection.Add would reject
        /// with an exception.
        /// </summary>
        private void AddFieldToDatatable(System.Data.DataTable WorkDataTable, string FieldName, Type FieldType)
        {
            int ColumnIndex = MyDORVOTRO_Tools.GetColumnIndexInDatatable(WorkDataTable, FieldName);
            if (ColumnIndex == -1)
            {
                WorkDataTable.Columns.Add(FieldName, FieldType);
            }
        }

        /// <summary>
        /// Check if record has disable parrent value
        /// </summary>
        /// <param name="RowIndex"></param>
        /// <returns></returns>
        public bool CheckTaskDisablesForParentDepartment(int RowIndex)
        {
            // A positive stamp means an ancestor department disabled this item, so the target may
            // not change it. The department's name is looked up for the message, and false stops
            // the caller.
            if (MyDORVOTRO_Tools.GetIntValue(TaskListDataTable.Rows[RowIndex]["DisableMenuFromParentDepartmentsID"].ToString()) > 0)
            {
                string PermissionsOA_DepartmentsID = "";
                // This GetValue overload takes both connection and transaction pairs instead of
                // branching on isDBCompactEdition.
                PermissionsOA_DepartmentsID = MyDORVOTRO_Tools.GetValue("Name", "OA_Departments", "OA_DepartmentsID=" + TaskListDataTable.Rows[RowIndex]["DisableMenuFromParentDepartmentsID"].ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                // Logged as information with number 51077. The message starts with the item's
                // translated menu text in brackets and names the department that must be changed
                // first.
                ActiveDatabase.ErrorAdd(51077,
                                        "",
                                        "[" + TaskListDataTable.Rows[RowIndex]["MenuText_Translated"].ToString() + "]" + "\n" + "<T>First mark this records (or its parent) for mentioned department!</T>" + "\n" + "<T>Department</T>: " + PermissionsOA_DepartmentsID,		
                                        "",
                                        OA_BusinessObject.ErrorTypeENUM.ErrorType_Information,
                                        "OA_BusinessObject",
                                        "Permissions",
                                        "CheckTaskDisablesForParentDepartment",
                                        "DORVOTRO_Administrate", 
                                        0);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Check if record has disable parrent value
        /// </summary>
        /// <param name="RowIndex"></param>
        /// <returns></returns>
        public bool CheckMacrosDisablesForParentDepartment(int RowIndex)
        {
            // Same rule as the task check, applied to a macro row; the message names only the
            // department, not the macro.
            if (MyDORVOTRO_Tools.GetIntValue(MacroListDataTable.Rows[RowIndex]["DisableMenuFromParentDepartmentsID"].ToString()) > 0)
            {
                string PermissionsOA_DepartmentsID = "";
                PermissionsOA_DepartmentsID = MyDORVOTRO_Tools.GetValue("Name", "OA_Departments", "OA_DepartmentsID=" + MacroListDataTable.Rows[RowIndex]["DisableMenuFromParentDepartmentsID"].ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(51077,
                                        "",
                                        "<T>First mark this records (or its parent) for mentioned department!</T>" + "\n" + "<T>Department</T>: " + PermissionsOA_DepartmentsID,
                                        "",
                                        OA_BusinessObject.ErrorTypeENUM.ErrorType_Information,
                                        "OA_BusinessObject",
                                        "Permissions",
                                        "CheckMacrosDisablesForParentDepartment",
                                        "DORVOTRO_Administrate", 
                                        0);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Set enable or disable value for task.
        /// Enable = true is opposite then disable (DataRow[Enable]=false), this is due to easy create DataTable with no disabled records by default.
        /// If value is changed then all progenies are disabled and all ancestors are enabled.
        /// Can't Enable/Disable if:
        /// * User is Administrator,
        /// * User or assigned department has parent record that is disabled.
        /// </summary>
        public bool SetTaskPemission(int RowIndex)
        {
            // User is administrator
            if (IsUserAdministrator())
            {
                // Each refusal returns false with an entry already added through ErrorAdd by the
                // check that failed.
                return false;
            }

            // Can't disable for your department
            if (!CheckSameDeparmtment())
            {
                // Editing exceptions for the caller's own department, or for a user in it, is
                // refused.
                return false;
            }

            // Check parent for disabled task
            if (!CheckTaskDisablesForParentDepartment(RowIndex))
            {
                // The clicked row itself must not carry a stamp from an ancestor department.
                return false;
            }

            // Can't disable ancestors if at least one ancestor is disabled
            if (!CheckTaskAncestry(TaskListDataTable.Rows[RowIndex]["ParentID"].ToString()))
            {
                // Every ancestor must be free of stamps. Example: toggling item 12, which sits
                // under 7 under 3, checks rows 7 and 3.
                return false;
            }

            // Can't disable progenies if at least one progeny is disabled
            if (!CheckProgenyDisables(TaskListDataTable.Rows[RowIndex]["OA_TaskMenuID"].ToString()))
            {
                // Every descendant must be free of stamps as well, because the toggle below
                // rewrites the whole subtree.
                return false;
            }

            // Enable true means allowed, so this branch disables. Example: with 3 > 7 > 12,
            // disabling 7 sets Enable false on 7 and 12 and leaves 3 alone.
            if (MyDORVOTRO_Tools.GetBooleanValue(TaskListDataTable.Rows[RowIndex]["Enable"].ToString()))
            {
                // Disable this record and all progenies
                TaskListDataTable.Rows[RowIndex]["Enable"] = false;
                SetProgenyDisables(TaskListDataTable.Rows[RowIndex]["OA_TaskMenuID"].ToString(), false);
            }
            else
            {
                // Enable this record and all ancestors
                TaskListDataTable.Rows[RowIndex]["Enable"] = true;
                // Enabling allows the row, its whole subtree and every ancestor. Example: enabling
                // 7 in 3 > 7 > 12 sets 7, 12 and 3 to true.
                SetProgenyDisables(TaskListDataTable.Rows[RowIndex]["OA_TaskMenuID"].ToString(), true);
                SetAncestryDisables(TaskListDataTable.Rows[RowIndex]["ParentID"].ToString(), true);
            }

            // Changes exist only in memory; nothing reaches the database until
            // UpdateTaskPermission runs.
            TaskListDataTable.AcceptChanges();
            return true;
        }

        /// <summary>
        /// Check if it is possible to disable/enable ancestors (All ancestors must be enabled for disable or enable task)
        /// </summary>
        /// <param name="ParentIDValue"></param>
        /// <returns></returns>
        private bool CheckTaskAncestry(string ParentIDValue)
        {
            // Finds the row whose OA_TaskMenuID equals the given ParentID and recurses on that
            // row's ParentID, so the whole chain up to the root is checked. IDs are compared as
            // text. The walk ends when no row has the ID, such as a root's ParentID of 0.
            for (int TaskIndex = 0; TaskIndex < TaskListDataTable.Rows.Count; TaskIndex++)
            {
                if (TaskListDataTable.Rows[TaskIndex]["OA_TaskMenuID"].ToString() == ParentIDValue)
                {
                    // Check parent for disabled task
                    if (!CheckTaskDisablesForParentDepartment(TaskIndex))
                    {
                        return false;
                    }

                    // Check ancestors
                    if (!CheckTaskAncestry(TaskListDataTable.Rows[TaskIndex]["ParentID"].ToString()))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Check if it is possible to disable all progenies
        /// </summary>
        /// <param name="IDValue">Current record OA_TaskMenuID value.</param>
        /// <returns></returns>
        private bool CheckProgenyDisables(string IDValue)
        {
            // Visits every row whose ParentID is the given ID and recurses into its children, so
            // all descendants are checked. The first stamped descendant stops the walk with false.
            // Each level scans the whole table.
            for (int TaskIndex = 0; TaskIndex < TaskListDataTable.Rows.Count; TaskIndex++)
            {
                if (TaskListDataTable.Rows[TaskIndex]["ParentID"].ToString() == IDValue)
                {
                    // Check parent for disabled task
                    if (!CheckTaskDisablesForParentDepartment(TaskIndex))
                    {
                        return false;
                    }
                    
                    // Check progenies
                    if (!CheckProgenyDisables(TaskListDataTable.Rows[TaskIndex]["OA_TaskMenuID"].ToString()))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Sets Enable on all descendants of the given ID, depth first; the row itself is set by
        /// the caller.
        /// </summary>
        private void SetProgenyDisables(string IDValue, bool SetValue)
        {
            for (int TaskIndex = 0; TaskIndex < TaskListDataTable.Rows.Count; TaskIndex++)
            {
                if (TaskListDataTable.Rows[TaskIndex]["ParentID"].ToString() == IDValue)
                {
                    TaskListDataTable.Rows[TaskIndex]["Enable"] = SetValue;
                    SetProgenyDisables(TaskListDataTable.Rows[TaskIndex]["OA_TaskMenuID"].ToString(), SetValue);
                }
            }
        }

        /// <summary>
        /// Walks up from the given ParentID, setting Enable on each ancestor until no row has the
        /// next ID.
        /// </summary>
        private void SetAncestryDisables(string ParentIDValue, bool SetValue)
        {
            for (int TaskIndex = 0; TaskIndex < TaskListDataTable.Rows.Count; TaskIndex++)
            {
                if (TaskListDataTable.Rows[TaskIndex]["OA_TaskMenuID"].ToString() == ParentIDValue)
                {
                    TaskListDataTable.Rows[TaskIndex]["Enable"] = SetValue;
                    SetAncestryDisables(TaskListDataTable.Rows[TaskIndex]["ParentID"].ToString(), SetValue);
                }
            }
        }

        /// <summary>
        /// Resets the task list to all allowed with no inherited stamp. Because Enable true means
        /// allowed, a fresh list reads as having no exceptions.
        /// </summary>
        private void SetCheckBoxesForMenuPermissions()
        {
            for (int TaskIndex = 0; TaskIndex < TaskListDataTable.Rows.Count; TaskIndex++)
            {
                // Set check box for all tasks. This is opposite value!
                TaskListDataTable.Rows[TaskIndex]["Enable"] = true;
                TaskListDataTable.Rows[TaskIndex]["DisableMenuFromParentDepartmentsID"] = DBNull.Value;
            }
            // Accepting leaves no pending changes, so the reset becomes the new baseline.
            TaskListDataTable.AcceptChanges();
        }

        /// <summary>
        /// Same reset for the macro list: every macro allowed and every stamp cleared.
        /// </summary>
        private void SetCheckBoxesForMacroPermissions()
        {
            for (int TaskIndex = 0; TaskIndex < MacroListDataTable.Rows.Count; TaskIndex++)
            {
                // Set check box for all tasks. This is opposite value!
                MacroListDataTable.Rows[TaskIndex]["Enable"] = true;
                MacroListDataTable.Rows[TaskIndex]["DisableMenuFromParentDepartmentsID"] = DBNull.Value;
            }
            MacroListDataTable.AcceptChanges();
        }

        /// <summary>
        /// Resets the view list to no filter, all four actions allowed, no conditions and no
        /// inherited values, before GetViewFilters overlays stored data.
        /// </summary>
        private void SetCheckBoxesForViewPermissions()
        {
            for (int ViewIndex = 0; ViewIndex < ViewListDataTable.Rows.Count; ViewIndex++)
            {
                // Set default values
                ViewListDataTable.Rows[ViewIndex]["Filter exists"] = false;
                ViewListDataTable.Rows[ViewIndex]["Parent department filter exists"] = false;
                ViewListDataTable.Rows[ViewIndex]["ParentOA_DepartmentsID"] = DBNull.Value;
                ViewListDataTable.Rows[ViewIndex]["XML_WHERE"] = DBNull.Value;

                ViewListDataTable.Rows[ViewIndex]["Read"] = true;
                ViewListDataTable.Rows[ViewIndex]["Insert"] = true;
                ViewListDataTable.Rows[ViewIndex]["Update"] = true;
                ViewListDataTable.Rows[ViewIndex]["Delete"] = true;
                // Condition flags default to false with empty XML. GetViewFilters sets them true
                // only when the stored XML is non-empty.
                ViewListDataTable.Rows[ViewIndex]["Insert condition"] = false;
                ViewListDataTable.Rows[ViewIndex]["Update condition"] = false;
                ViewListDataTable.Rows[ViewIndex]["Delete condition"] = false;
                ViewListDataTable.Rows[ViewIndex]["Insert condition XML_WHERE"] = DBNull.Value;
                ViewListDataTable.Rows[ViewIndex]["Update condition XML_WHERE"] = DBNull.Value;
                ViewListDataTable.Rows[ViewIndex]["Delete condition XML_WHERE"] = DBNull.Value;
                ViewListDataTable.Rows[ViewIndex]["Parent read exists departmentsID"] = DBNull.Value;
                ViewListDataTable.Rows[ViewIndex]["Parent insert exists departmentsID"] = DBNull.Value;
                ViewListDataTable.Rows[ViewIndex]["Parent update exists departmentsID"] = DBNull.Value;
                ViewListDataTable.Rows[ViewIndex]["Parent delete exists departmentsID"] = DBNull.Value;
                ViewListDataTable.Rows[ViewIndex]["Parent insert condition departmentsID"] = DBNull.Value;
                ViewListDataTable.Rows[ViewIndex]["Parent update condition departmentsID"] = DBNull.Value;
                ViewListDataTable.Rows[ViewIndex]["Parent delete condition departmentsID"] = DBNull.Value;
                ViewListDataTable.Rows[ViewIndex]["Parent insert condition exists"] = false;
                ViewListDataTable.Rows[ViewIndex]["Parent update condition exists"] = false;
                ViewListDataTable.Rows[ViewIndex]["Parent delete condition exists"] = false;
            }
            ViewListDataTable.AcceptChanges();
        }


        /// <summary>
        /// Set enable or disable value for Macros.
        /// Enable = true is opposite then disable (DataRow[Enable]=false), this is due to easy create DataTable with no disabled records by default.
        /// If value is changed then all progenies are disabled and all ancestors are enabled.
        /// Can't Enable/Disable if:
        /// * User is Administrator,
        /// * User or assigned department has parent record that is disabled.
        /// </summary>
        public bool SetMacrosPemission(int RowIndex)
        {
            // User is administrator
            if (IsUserAdministrator())
            {
                // Same checks and toggle as SetTaskPemission, applied to MacroListDataTable and
                // keyed by OA_MacrosID.
                return false;
            }

            // Can't disable for your department
            if (!CheckSameDeparmtment())
            {
                return false;
            }

            // Check parent for disabled task
            if (!CheckMacrosDisablesForParentDepartment(RowIndex))
            {
                return false;
            }

            // Can't disable ancestors if at least one ancestor is disabled
            if (!CheckMacroAncestry(MacroListDataTable.Rows[RowIndex]["ParentID"].ToString()))
            {
                return false;
            }

            // Can't disable progenies if at least one progeny is disabled
            if (!CheckMacroProgenyDisables(MacroListDataTable.Rows[RowIndex]["OA_MacrosID"].ToString()))
            {
                return false;
            }

            // Disabling covers the macro and its subtree. Enabling covers the macro, its subtree
            // and every ancestor, as in the task version.
            if (MyDORVOTRO_Tools.GetBooleanValue(MacroListDataTable.Rows[RowIndex]["Enable"].ToString()))
            {
                // Disable this record and all progenies
                MacroListDataTable.Rows[RowIndex]["Enable"] = false;
                SetMacroProgenyDisables(MacroListDataTable.Rows[RowIndex]["OA_MacrosID"].ToString(), false);
            }
            else
            {
                // Enable this record and all ancestors
                MacroListDataTable.Rows[RowIndex]["Enable"] = true;
                SetMacroProgenyDisables(MacroListDataTable.Rows[RowIndex]["OA_MacrosID"].ToString(), true);
                SetMacroAncestryDisables(MacroListDataTable.Rows[RowIndex]["ParentID"].ToString(), true);
            }

            // Only the in-memory list changes; UpdateMacroPermission saves it.
            MacroListDataTable.AcceptChanges();
            return true;
        }

        /// <summary>
        /// Check if it is possible to disable/enable ancestors (All ancestors must be enabled for disable or enable task)
        /// </summary>
        /// <param name="ParentIDValue"></param>
        /// <returns></returns>
        private bool CheckMacroAncestry(string ParentIDValue)
        {
            // Walks up the macro tree by OA_MacrosID and ParentID, refusing when any ancestor
            // carries a stamp.
            for (int TaskIndex = 0; TaskIndex < MacroListDataTable.Rows.Count; TaskIndex++)
            {
                if (MacroListDataTable.Rows[TaskIndex]["OA_MacrosID"].ToString() == ParentIDValue)
                {
                    // Check parent for disabled task
                    if (!CheckMacrosDisablesForParentDepartment(TaskIndex))
                    {
                        return false;
                    }

                    // Check ancestors
                    if (!CheckMacroAncestry(MacroListDataTable.Rows[TaskIndex]["ParentID"].ToString()))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Check if it is possible to disable all progenies
        /// </summary>
        /// <param name="IDValue">Current record OA_MacrosID value.</param>
        /// <returns></returns>
        private bool CheckMacroProgenyDisables(string IDValue)
        {
            // Walks the whole macro subtree, refusing when any descendant carries a stamp.
            for (int TaskIndex = 0; TaskIndex < MacroListDataTable.Rows.Count; TaskIndex++)
            {
                if (MacroListDataTable.Rows[TaskIndex]["ParentID"].ToString() == IDValue)
                {
                    // Check parent for disabled task
                    if (!CheckMacrosDisablesForParentDepartment(TaskIndex))
                    {
                        return false;
                    }

                    // Check progenies
                    if (!CheckMacroProgenyDisables(MacroListDataTable.Rows[TaskIndex]["OA_MacrosID"].ToString()))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Sets Enable on every macro below the given ID, recursively.
        /// </summary>
        private void SetMacroProgenyDisables(string IDValue, bool SetValue)
        {
            for (int TaskIndex = 0; TaskIndex < MacroListDataTable.Rows.Count; TaskIndex++)
            {
                if (MacroListDataTable.Rows[TaskIndex]["ParentID"].ToString() == IDValue)
                {
                    MacroListDataTable.Rows[TaskIndex]["Enable"] = SetValue;
                    SetMacroProgenyDisables(MacroListDataTable.Rows[TaskIndex]["OA_MacrosID"].ToString(), SetValue);
                }
            }
        }

        /// <summary>
        /// Sets Enable on each macro above the given ParentID, up to the root.
        /// </summary>
        private void SetMacroAncestryDisables(string ParentIDValue, bool SetValue)
        {
            for (int TaskIndex = 0; TaskIndex < MacroListDataTable.Rows.Count; TaskIndex++)
            {
                if (MacroListDataTable.Rows[TaskIndex]["OA_MacrosID"].ToString() == ParentIDValue)
                {
                    MacroListDataTable.Rows[TaskIndex]["Enable"] = SetValue;
                    SetMacroAncestryDisables(MacroListDataTable.Rows[TaskIndex]["ParentID"].ToString(), SetValue);
                }
            }
        }
        
        #endregion

        #region "Get"

        /// <summary>
        /// Get complete tasks list - DataTable.
        /// </summary>
        /// <param name="pOA_DepartmentsID">OA_DepartmentsID value or 0 if OA_UsersID is used.</param>
        /// <param name="pOA_UsersID">OA_UsersID value or 0 if OA_DepartmentsID is used.</param>
        /// <param name="pActiveDataBase">Selected DataBase.</param>
        public void Get(int pOA_DepartmentsID, int pOA_UsersID, DataBase pActiveDataBase)
        {
            // Get stores the database, then each of the four Get* methods resets its list and
            // overlays the target's exceptions; each also writes OA_DepartmentsID and OA_UsersID.
            // The lists must already have been built by ListFillData; before that they hold no
            // rows to mark.
            ActiveDatabase = pActiveDataBase;

            // Exceptions for tasks
            GetTasks(pOA_DepartmentsID, pOA_UsersID, pActiveDataBase);

            // Exceptions for macro
            GetMacro(pOA_DepartmentsID, pOA_UsersID, pActiveDataBase);

            // Exceptions for views
            GetViewFilters(pOA_DepartmentsID, pOA_UsersID, pActiveDataBase);

            // Exceptions for tables
            GetTables(pOA_DepartmentsID, pOA_UsersID, pActiveDataBase);
        }

        /// <summary>
        /// Overlays table permissions in two passes. The first applies the target's own
        /// OA_TablePermissions rows. The second applies denials and conditions from ancestor
        /// departments and records the supplying department in the Parent* columns.
        /// </summary>
        private void GetTables(int pOA_DepartmentsID, int pOA_UsersID, DataBase pActiveDataBase)
        {
            OA_DepartmentsID = pOA_DepartmentsID;
            OA_UsersID = pOA_UsersID;

            System.Data.DataTable WorkingDataTable = new System.Data.DataTable();

            // Filters for active department or user
            string Commandstring = "SELECT * FROM OA_TablePermissions WHERE ";
            // Filters for active department or user
            if (OA_DepartmentsID > 0)
            {
                // A department target wins when its ID is positive; otherwise the user ID is used,
                // so with both at 0 the query asks for OA_UsersID = 0.
                Commandstring = Commandstring + " OA_DepartmentsID = " + OA_DepartmentsID;
            }
            else
            {
                Commandstring = Commandstring + " OA_UsersID = " + OA_UsersID;
            }

            // Read data for selected department or user
            if (ActiveDatabase.isDBCompactEdition)
            {
                // Both read branches run the same query; only the connection, timeout and
                // transaction objects differ by database kind.
                MyDORVOTRO_Tools.FillDataTableFromDatabase(Commandstring, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
            }
            else
            {
                MyDORVOTRO_Tools.FillDataTableFromDatabase(Commandstring, WorkingDataTable, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans);
            }

            // The reset comes after the read and before the overlay, so rows without a stored
            // permission end up fully allowed.
            SetCheckBoxesForTablePermissions();

            int RowIndex;

            if (WorkingDataTable.Rows.Count > 0)
            {
                for (int RowsIndex = 0; RowsIndex < WorkingDataTable.Rows.Count; RowsIndex++)
                {
                    // Stored rows are matched on TableName against the list's TABLE_NAME; stored
                    // tables missing from the list are skipped.
                    RowIndex = MyDORVOTRO_Tools.FindInDataTable(TableListDataTable, "TABLE_NAME", WorkingDataTable.Rows[RowsIndex]["TableName"].ToString());
                    if (RowIndex != -1)
                    {
                        // In the own pass every flag is set from the stored row as the inverse of
                        // its Deny column, not only when denied.
                        TableListDataTable.Rows[RowIndex]["Read"] = !MyDORVOTRO_Tools.GetBooleanValue(WorkingDataTable.Rows[RowsIndex]["DenyRead"].ToString());
                        TableListDataTable.Rows[RowIndex]["Insert"] = !MyDORVOTRO_Tools.GetBooleanValue(WorkingDataTable.Rows[RowsIndex]["DenyInsert"].ToString());
                        TableListDataTable.Rows[RowIndex]["Update"] = !MyDORVOTRO_Tools.GetBooleanValue(WorkingDataTable.Rows[RowsIndex]["DenyUpdate"].ToString());
                        TableListDataTable.Rows[RowIndex]["Delete"] = !MyDORVOTRO_Tools.GetBooleanValue(WorkingDataTable.Rows[RowsIndex]["DenyDelete"].ToString());
                        // Conditions are copied through GetStringValue, and a NULL column reads as
                        // an empty string through ToString.
                        TableListDataTable.Rows[RowIndex]["Insert condition XML_WHERE"] = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable.Rows[RowsIndex]["XML_InsertCondition"].ToString());
                        TableListDataTable.Rows[RowIndex]["Update condition XML_WHERE"] = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable.Rows[RowsIndex]["XML_UpdateCondition"].ToString());
                        TableListDataTable.Rows[RowIndex]["Delete condition XML_WHERE"] = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable.Rows[RowsIndex]["XML_DeleteCondition"].ToString());
                        // The condition flag follows the copied XML: non-empty XML turns it on,
                        // otherwise it stays at the reset value of false.
                        if (MyDORVOTRO_Tools.GetStringValue(TableListDataTable.Rows[RowIndex]["Insert condition XML_WHERE"].ToString()) != "")
                        {
                            TableListDataTable.Rows[RowIndex]["Insert condition"] = true;
                        }
                        if (MyDORVOTRO_Tools.GetStringValue(TableListDataTable.Rows[RowIndex]["Update condition XML_WHERE"].ToString()) != "")
                        {
                            TableListDataTable.Rows[RowIndex]["Update condition"] = true;
                        }
                        if (MyDORVOTRO_Tools.GetStringValue(TableListDataTable.Rows[RowIndex]["Delete condition XML_WHERE"].ToString()) != "")
                        {
                            TableListDataTable.Rows[RowIndex]["Delete condition"] = true;
                        }
                    }
                }
                TableListDataTable.AcceptChanges();
            }

            // Read table values from mother departments
            string RecordsOnAnchestryString = "";
            // For a department target, the ancestor string is seeded empty. For a user target, it
            // is seeded with the user's own department before GetAncestryIDs runs.
            string AnchestryDepartmentsID = OA_DepartmentsID.ToString();
            if (OA_UsersID > 0)
            {
                if (ActiveDatabase.isDBCompactEdition)
                {
                    AnchestryDepartmentsID = MyDORVOTRO_Tools.GetValue("OA_DepartmentsID", "OA_Users", "OA_UsersID=" + OA_UsersID.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
                }
                else
                {
                    AnchestryDepartmentsID = MyDORVOTRO_Tools.GetValue("OA_DepartmentsID", "OA_Users", "OA_UsersID=" + OA_UsersID.ToString(), ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans);
                }
                RecordsOnAnchestryString = AnchestryDepartmentsID;
            }

            // A department ID of 0, such as for a user with no department, means there are no
            // ancestors to read.
            if (MyDORVOTRO_Tools.GetIntValue(AnchestryDepartmentsID) == 0)
            {
                return; // Top menu
            }

            // Get all Departments OA_DepartmentsID on anchestry
            if (ActiveDatabase.isDBCompactEdition)
            {
                // GetAncestryIDs receives the seeded string by reference. Its result is placed
                // inside IN(...), so it must be a comma-separated list of department IDs.
                MyDORVOTRO_Tools.GetAncestryIDs(ref RecordsOnAnchestryString, "OA_Departments", "OA_DepartmentsID", AnchestryDepartmentsID, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.CommandTimeout, false);
            }
            else
            {
                MyDORVOTRO_Tools.GetAncestryIDs(ref RecordsOnAnchestryString, "OA_Departments", "OA_DepartmentsID", AnchestryDepartmentsID, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, false);
            }

            // An empty list means there are no inherited rows to read.
            if (RecordsOnAnchestryString == "")
            {
                return;
            }

            // Filters from mother departments
            Commandstring = "SELECT * FROM OA_TablePermissions WHERE OA_DepartmentsID in(" + RecordsOnAnchestryString + ")";

            // Read data for all mother departments
            if (ActiveDatabase.isDBCompactEdition)
            {
                // This read clears the rows of the first pass, so the loop below meets only the
                // ancestor rows.
                MyDORVOTRO_Tools.FillDataTableFromDatabase(Commandstring, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
            }
            else
            {
                MyDORVOTRO_Tools.FillDataTableFromDatabase(Commandstring, WorkingDataTable, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans);
            }

            if (WorkingDataTable.Rows.Count > 0)
            {
                for (int RowsIndex = 0; RowsIndex < WorkingDataTable.Rows.Count; RowsIndex++)
                {
                    // Inherited rows only tighten. A true Deny sets the flag false and records the
                    // department; an ancestor row without a Deny leaves the own-pass value in
                    // place.
                    RowIndex = MyDORVOTRO_Tools.FindInDataTable(TableListDataTable, "TABLE_NAME", WorkingDataTable.Rows[RowsIndex]["TableName"].ToString());
                    if (RowIndex != -1)
                    {
                        if (MyDORVOTRO_Tools.GetBooleanValue(WorkingDataTable.Rows[RowsIndex]["DenyRead"].ToString()))
                        {
                            TableListDataTable.Rows[RowIndex]["Read"] = false;
                            TableListDataTable.Rows[RowIndex]["Parent read exists departmentsID"] = WorkingDataTable.Rows[RowsIndex]["OA_DepartmentsID"];
                        }
                        if (MyDORVOTRO_Tools.GetBooleanValue(WorkingDataTable.Rows[RowsIndex]["DenyInsert"].ToString()))
                        {
                            // DataTable column lookup falls back to a case-insensitive match, so
                            // "insert", "update" and "delete" reach the capitalised columns.
                            TableListDataTable.Rows[RowIndex]["insert"] = false;
                            TableListDataTable.Rows[RowIndex]["Parent insert exists departmentsID"] = WorkingDataTable.Rows[RowsIndex]["OA_DepartmentsID"];
                        }
                        if (MyDORVOTRO_Tools.GetBooleanValue(WorkingDataTable.Rows[RowsIndex]["DenyUpdate"].ToString()))
                        {
                            TableListDataTable.Rows[RowIndex]["update"] = false;
                            TableListDataTable.Rows[RowIndex]["Parent update exists departmentsID"] = WorkingDataTable.Rows[RowsIndex]["OA_DepartmentsID"];
                        }
                        if (MyDORVOTRO_Tools.GetBooleanValue(WorkingDataTable.Rows[RowsIndex]["DenyDelete"].ToString()))
                        {
                            TableListDataTable.Rows[RowIndex]["delete"] = false;
                            TableListDataTable.Rows[RowIndex]["Parent delete exists departmentsID"] = WorkingDataTable.Rows[RowsIndex]["OA_DepartmentsID"];
                        }
                        // Here an inherited condition is detected by the column not being NULL, so
                        // an empty string also sets the flag. GetViewFilters instead tests for
                        // non-empty text.
                        if (!DBNull.Value.Equals(WorkingDataTable.Rows[RowsIndex]["XML_InsertCondition"]))
                        {
                            TableListDataTable.Rows[RowIndex]["Parent insert condition departmentsID"] = WorkingDataTable.Rows[RowsIndex]["OA_DepartmentsID"];
                            TableListDataTable.Rows[RowIndex]["Parent insert condition exists"] = true;
                        }
                        if (!DBNull.Value.Equals(WorkingDataTable.Rows[RowsIndex]["XML_UpdateCondition"]))
                        {
                            TableListDataTable.Rows[RowIndex]["Parent update condition departmentsID"] = WorkingDataTable.Rows[RowsIndex]["OA_DepartmentsID"];
                            TableListDataTable.Rows[RowIndex]["Parent update condition exists"] = true;
                        }
                        if (!DBNull.Value.Equals(WorkingDataTable.Rows[RowsIndex]["XML_DeleteCondition"]))
                        {
                            TableListDataTable.Rows[RowIndex]["Parent delete condition departmentsID"] = WorkingDataTable.Rows[RowsIndex]["OA_DepartmentsID"];
                            TableListDataTable.Rows[RowIndex]["Parent delete condition exists"] = true;
                        }
                    }
                }
                TableListDataTable.AcceptChanges();
            }
        }

        /// <summary>
        /// Resets every table row to allowed, with no conditions and no inherited values. It
        /// deletes rows whose TABLE_TYPE does not contain "TABLE", for example a "VIEW" entry.
        /// </summary>
        private void SetCheckBoxesForTablePermissions()
        {
            // Walking from the last row down keeps the indexes of rows not yet visited valid when
            // a deletion removes a row at once.
            for (int TaskIndex = TableListDataTable.Rows.Count - 1; TaskIndex >= 0; TaskIndex--)
            {
                if (TableListDataTable.Rows[TaskIndex]["TABLE_TYPE"].ToString().IndexOf("TABLE") != -1)
                {
                    TableListDataTable.Rows[TaskIndex]["Read"] = true;
                    TableListDataTable.Rows[TaskIndex]["Insert"] = true;
                    TableListDataTable.Rows[TaskIndex]["Update"] = true;
                    TableListDataTable.Rows[TaskIndex]["Delete"] = true;
                    TableListDataTable.Rows[TaskIndex]["Insert condition"] = false;
                    TableListDataTable.Rows[TaskIndex]["Update condition"] = false;
                    TableListDataTable.Rows[TaskIndex]["Delete condition"] = false;
                    TableListDataTable.Rows[TaskIndex]["Insert condition XML_WHERE"] = DBNull.Value;
                    TableListDataTable.Rows[TaskIndex]["Update condition XML_WHERE"] = DBNull.Value;
                    TableListDataTable.Rows[TaskIndex]["Delete condition XML_WHERE"] = DBNull.Value;
                    TableListDataTable.Rows[TaskIndex]["Parent read exists departmentsID"] = DBNull.Value;
                    TableListDataTable.Rows[TaskIndex]["Parent insert exists departmentsID"] = DBNull.Value;
                    TableListDataTable.Rows[TaskIndex]["Parent update exists departmentsID"] = DBNull.Value;
                    TableListDataTable.Rows[TaskIndex]["Parent delete exists departmentsID"] = DBNull.Value;
                    TableListDataTable.Rows[TaskIndex]["Parent insert condition departmentsID"] = DBNull.Value;
                    TableListDataTable.Rows[TaskIndex]["Parent update condition departmentsID"] = DBNull.Value;
                    TableListDataTable.Rows[TaskIndex]["Parent delete condition departmentsID"] = DBNull.Value;
                    TableListDataTable.Rows[TaskIndex]["Parent insert condition departmentsID"] = DBNull.Value;
                    TableListDataTable.Rows[TaskIndex]["Parent update condition departmentsID"] = DBNull.Value;
                    TableListDataTable.Rows[TaskIndex]["Parent delete condition departmentsID"] = DBNull.Value;
                    TableListDataTable.Rows[TaskIndex]["Parent insert condition exists"] = false;
                    TableListDataTable.Rows[TaskIndex]["Parent update condition exists"] = false;
                    TableListDataTable.Rows[TaskIndex]["Parent delete condition exists"] = false;
                }
                else
                {
                    TableListDataTable.Rows[TaskIndex].Delete();
                }
            }

            // AcceptChanges also removes rows marked deleted, so the list keeps only tables.
            TableListDataTable.AcceptChanges();
        }

        /// <summary>
        /// Overlays view permissions in two passes, using a separate table for the ancestor rows.
        /// The first applies the target's own filter, denials and conditions. The second applies
        /// ancestor filters, denials and conditions and records the supplying department.
        /// </summary>
        private void GetViewFilters(int pOA_DepartmentsID, int pOA_UsersID, DataBase pActiveDataBase)
        {
            OA_DepartmentsID = pOA_DepartmentsID;
            OA_UsersID = pOA_UsersID;

            System.Data.DataTable WorkingDataTable = new System.Data.DataTable();

            // Filters for active department or user
            string Commandstring = "SELECT XML_WHERE,ViewName,DenyRead,DenyInsert,DenyUpdate,DenyDelete,XML_InsertCondition,XML_UpdateCondition,XML_DeleteCondition FROM OA_ViewPermissions WHERE ";
            // Filters for active department or user
            if (OA_DepartmentsID > 0)
            {
                // Same target rule as the other Get methods: a positive department ID wins,
                // otherwise the user ID is used.
                Commandstring = Commandstring + " OA_DepartmentsID = " + OA_DepartmentsID;
            }
            else
            {
                Commandstring = Commandstring + " OA_UsersID = " + OA_UsersID;
            }

            
            // Read data for selected department or user
            if (ActiveDatabase.isDBCompactEdition)
            {
                MyDORVOTRO_Tools.FillDataTableFromDatabase(Commandstring, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
            }
            else
            {
                MyDORVOTRO_Tools.FillDataTableFromDatabase(Commandstring, WorkingDataTable, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans);
            }

            // Reset flags
            SetCheckBoxesForViewPermissions();

            int RowIndex;

            if (WorkingDataTable.Rows.Count > 0)
            {
                for (int RowsIndex = 0; RowsIndex < WorkingDataTable.Rows.Count; RowsIndex++)
                {
                    // Stored rows are matched by ViewName; a view no longer in OA_Views is
                    // skipped.
                    RowIndex = MyDORVOTRO_Tools.FindInDataTable(ViewListDataTable, "ViewName", WorkingDataTable.Rows[RowsIndex]["ViewName"].ToString());
                    if (RowIndex != -1)
                    {
                        // Unlike the table pass, only stored values that restrict something change
                        // the list: a non-empty filter, a true Deny or a non-empty condition.
                        // Everything else keeps its reset value.
                        if (MyDORVOTRO_Tools.GetStringValue(WorkingDataTable.Rows[RowsIndex]["XML_WHERE"].ToString()) != "")
                        {
                            ViewListDataTable.Rows[RowIndex]["Filter exists"] = true;
                            ViewListDataTable.Rows[RowIndex]["XML_WHERE"] = WorkingDataTable.Rows[RowsIndex]["XML_WHERE"].ToString();
                        }
                        if (MyDORVOTRO_Tools.GetBooleanValue(WorkingDataTable.Rows[RowsIndex]["DenyRead"].ToString()))
                        {
                            ViewListDataTable.Rows[RowIndex]["Read"] = false;
                        }
                        if (MyDORVOTRO_Tools.GetBooleanValue(WorkingDataTable.Rows[RowsIndex]["DenyInsert"].ToString()))
                        {
                            ViewListDataTable.Rows[RowIndex]["Insert"] = false;
                        }
                        if (MyDORVOTRO_Tools.GetBooleanValue(WorkingDataTable.Rows[RowsIndex]["DenyUpdate"].ToString()))
                        {
                            ViewListDataTable.Rows[RowIndex]["Update"] = false;
                        }
                        if (MyDORVOTRO_Tools.GetBooleanValue(WorkingDataTable.Rows[RowsIndex]["DenyDelete"].ToString()))
                        {
                            ViewListDataTable.Rows[RowIndex]["Delete"] = false;
                        }
                        if (MyDORVOTRO_Tools.GetStringValue(WorkingDataTable.Rows[RowsIndex]["XML_InsertCondition"].ToString()) != "")
                        {
                            ViewListDataTable.Rows[RowIndex]["Insert condition"] = true;
                            ViewListDataTable.Rows[RowIndex]["Insert condition XML_WHERE"] = WorkingDataTable.Rows[RowsIndex]["XML_InsertCondition"].ToString();
                        }
                        if (MyDORVOTRO_Tools.GetStringValue(WorkingDataTable.Rows[RowsIndex]["XML_UpdateCondition"].ToString()) != "")
                        {
                            ViewListDataTable.Rows[RowIndex]["Update condition"] = true;
                            ViewListDataTable.Rows[RowIndex]["Update condition XML_WHERE"] = WorkingDataTable.Rows[RowsIndex]["XML_UpdateCondition"].ToString();
                        }
                        if (MyDORVOTRO_Tools.GetStringValue(WorkingDataTable.Rows[RowsIndex]["XML_DeleteCondition"].ToString()) != "")
                        {
                            ViewListDataTable.Rows[RowIndex]["Delete condition"] = true;
                            ViewListDataTable.Rows[RowIndex]["Delete condition XML_WHERE"] = WorkingDataTable.Rows[RowsIndex]["XML_DeleteCondition"].ToString();
                        }
                    }
                }
                ViewListDataTable.AcceptChanges();
            }

            // Read filters from mother departments
            System.Data.DataTable WorkingDataTable2 = new System.Data.DataTable();
            // Same ancestry setup as GetTables: seeded empty for a department target, and with the
            // user's own department for a user target.
            string AnchestryOA_Department_ID = "";
            string OA_DepartmentID = OA_DepartmentsID.ToString();

            // Get Departments OA_DepartmentsID in anchestry
            if (OA_UsersID > 0)
            {
                if (ActiveDatabase.isDBCompactEdition)
                {
                    OA_DepartmentID = MyDORVOTRO_Tools.GetValue("OA_DepartmentsID", "OA_Users", "OA_UsersID=" + OA_UsersID.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
                }
                else
                {
                    OA_DepartmentID = MyDORVOTRO_Tools.GetValue("OA_DepartmentsID", "OA_Users", "OA_UsersID=" + OA_UsersID.ToString(), ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans);
                }
                AnchestryOA_Department_ID = OA_DepartmentID;
            }

            // Department 0 has no ancestors, so the own pass is the whole result.
            if (MyDORVOTRO_Tools.GetIntValue(OA_DepartmentID) == 0)
            {
                return; // Top menu
            }

            // Get all Departments OA_DepartmentsID in anchestry
            if (ActiveDatabase.isDBCompactEdition)
            {
                // Fills the comma-separated ancestor list used in the IN clause below.
                MyDORVOTRO_Tools.GetAncestryIDs(ref AnchestryOA_Department_ID, "OA_Departments", "OA_DepartmentsID", OA_DepartmentID, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.CommandTimeout, false);
            }
            else
            {
                MyDORVOTRO_Tools.GetAncestryIDs(ref AnchestryOA_Department_ID, "OA_Departments", "OA_DepartmentsID", OA_DepartmentID, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, false);
            }

            if (AnchestryOA_Department_ID == "")
            {
                return;
            }

            // Filters from mother departments
            Commandstring = "SELECT XML_WHERE,ViewName,OA_DepartmentsID,DenyRead,DenyInsert,DenyUpdate,DenyDelete,XML_InsertCondition,XML_UpdateCondition,XML_DeleteCondition FROM OA_ViewPermissions WHERE OA_DepartmentsID in(" + AnchestryOA_Department_ID + ")";

            
            // Read data for all mother departments
            if (ActiveDatabase.isDBCompactEdition)
            {
                // Ancestor rows go into WorkingDataTable2, so the own-pass rows in
                // WorkingDataTable are left untouched.
                MyDORVOTRO_Tools.FillDataTableFromDatabase(Commandstring, WorkingDataTable2, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
            }
            else
            {
                MyDORVOTRO_Tools.FillDataTableFromDatabase(Commandstring, WorkingDataTable2, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans);
            }

            if (WorkingDataTable2.Rows.Count > 0)
            {
                for (int RowsIndex = 0; RowsIndex < WorkingDataTable2.Rows.Count; RowsIndex++)
                {
                    // Each ancestor row can tighten the view further. When several ancestors
                    // restrict the same action, the department recorded is the one from the last
                    // matching row in the result.
                    RowIndex = MyDORVOTRO_Tools.FindInDataTable(ViewListDataTable, "ViewName", WorkingDataTable2.Rows[RowsIndex]["ViewName"].ToString());
                    if (RowIndex != -1)
                    {
                        // An inherited filter is shown as a flag plus its department. The
                        // ancestor's XML is not copied into XML_WHERE, which keeps only the
                        // target's own filter.
                        if (MyDORVOTRO_Tools.GetStringValue(WorkingDataTable2.Rows[RowsIndex]["XML_WHERE"].ToString()) != "")
                        {
                            ViewListDataTable.Rows[RowIndex]["Parent department filter exists"] = true;
                            ViewListDataTable.Rows[RowIndex]["ParentOA_DepartmentsID"] = WorkingDataTable2.Rows[RowsIndex]["OA_DepartmentsID"];
                        }
                        // Recording the department here makes DBUpdateViewPermission write
                        // DenyRead as false for this view, so the inherited denial is not stored
                        // again for the target.
                        if (MyDORVOTRO_Tools.GetBooleanValue(WorkingDataTable2.Rows[RowsIndex]["DenyRead"].ToString()))
                        {
                            ViewListDataTable.Rows[RowIndex]["Read"] = false;
                            ViewListDataTable.Rows[RowIndex]["Parent read exists departmentsID"] = WorkingDataTable2.Rows[RowsIndex]["OA_DepartmentsID"];
                        }
                        if (MyDORVOTRO_Tools.GetBooleanValue(WorkingDataTable2.Rows[RowsIndex]["DenyInsert"].ToString()))
                        {
                            ViewListDataTable.Rows[RowIndex]["Insert"] = false;
                            ViewListDataTable.Rows[RowIndex]["Parent insert exists departmentsID"] = WorkingDataTable2.Rows[RowsIndex]["OA_DepartmentsID"];
                        }
                        if (MyDORVOTRO_Tools.GetBooleanValue(WorkingDataTable2.Rows[RowsIndex]["DenyUpdate"].ToString()))
                        {
                            ViewListDataTable.Rows[RowIndex]["Update"] = false;
                            ViewListDataTable.Rows[RowIndex]["Parent update exists departmentsID"] = WorkingDataTable2.Rows[RowsIndex]["OA_DepartmentsID"];
                        }
                        if (MyDORVOTRO_Tools.GetBooleanValue(WorkingDataTable2.Rows[RowsIndex]["DenyDelete"].ToString()))
                        {
                            ViewListDataTable.Rows[RowIndex]["Delete"] = false;
                            ViewListDataTable.Rows[RowIndex]["Parent delete exists departmentsID"] = WorkingDataTable2.Rows[RowsIndex]["OA_DepartmentsID"];
                        }
                        if (MyDORVOTRO_Tools.GetStringValue(WorkingDataTable2.Rows[RowsIndex]["XML_InsertCondition"].ToString()) != "")
                        {
                            ViewListDataTable.Rows[RowIndex]["Parent insert condition exists"] = true;
                            ViewListDataTable.Rows[RowIndex]["Parent insert condition departmentsID"] = WorkingDataTable2.Rows[RowsIndex]["OA_DepartmentsID"];
                        }
                        if (MyDORVOTRO_Tools.GetStringValue(WorkingDataTable2.Rows[RowsIndex]["XML_UpdateCondition"].ToString()) != "")
                        {
                            ViewListDataTable.Rows[RowIndex]["Parent update condition exists"] = true;
                            ViewListDataTable.Rows[RowIndex]["Parent update condition departmentsID"] = WorkingDataTable2.Rows[RowsIndex]["OA_DepartmentsID"];
                        }
                        if (MyDORVOTRO_Tools.GetStringValue(WorkingDataTable2.Rows[RowsIndex]["XML_DeleteCondition"].ToString()) != "")
                        {
                            ViewListDataTable.Rows[RowIndex]["Parent delete condition exists"] = true;
                            ViewListDataTable.Rows[RowIndex]["Parent delete condition departmentsID"] = WorkingDataTable2.Rows[RowsIndex]["OA_DepartmentsID"];
                        }
                    }
                }
                ViewListDataTable.AcceptChanges();
            }
        }

        /// <summary>
        /// Overlays task-menu exceptions in two passes. GUIDs disabled by the target itself clear
        /// Enable. GUIDs disabled by ancestor departments clear Enable on the item and its whole
        /// subtree and stamp them with that department.
        /// </summary>
        private void GetTasks(int pOA_DepartmentsID, int pOA_UsersID, DataBase pActiveDataBase)
        {
            OA_DepartmentsID = pOA_DepartmentsID;
            OA_UsersID = pOA_UsersID;

            System.Data.DataTable WorkingDataTable = new System.Data.DataTable();

            // Only GUIDs are read; task rows are matched to the list by GUID, not by
            // OA_TaskMenuID.
            string Commandstring = "SELECT GUID FROM OA_MenuDesable WHERE ";

            // Filters for active department or user
            if (OA_DepartmentsID > 0)
            {
                Commandstring = Commandstring + " OA_DepartmentsID = " + OA_DepartmentsID;
            }
            else
            {
                Commandstring = Commandstring + " OA_UsersID = " + OA_UsersID;
            }

            // Read data for selected department or user
            if (ActiveDatabase.isDBCompactEdition)
            {
                MyDORVOTRO_Tools.FillDataTableFromDatabase(Commandstring, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
            }
            else
            {
                MyDORVOTRO_Tools.FillDataTableFromDatabase(Commandstring, WorkingDataTable, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans);
            }

            // The reset runs after the read and before marking, so items without a stored
            // exception show as allowed.
            SetCheckBoxesForMenuPermissions();

            int RowIndex;

            if (WorkingDataTable.Rows.Count > 0)
            {
                for (int RowsIndex = 0; RowsIndex < WorkingDataTable.Rows.Count; RowsIndex++)
                {
                    RowIndex = MyDORVOTRO_Tools.FindInDataTable(TaskListDataTable, "GUID", WorkingDataTable.Rows[RowsIndex]["GUID"].ToString());
                    if (RowIndex != -1)
                    {
                        // Own exceptions clear Enable but leave the stamp empty. The target can
                        // therefore still change them, and DBUpdateTaskPermission saves them
                        // again.
                        TaskListDataTable.Rows[RowIndex]["Enable"] = false;
                    }
                }
                TaskListDataTable.AcceptChanges();
            }

            // Read exceptions from mother departments
            string RecordsOnAnchestryString = "";
            // For a user target, the ancestor string is seeded with the user's department before
            // GetAncestryIDs runs.
            string AnchestryDepartmentsID = OA_DepartmentsID.ToString();
            if (OA_UsersID > 0)
            {
                if (ActiveDatabase.isDBCompactEdition)
                {
                    AnchestryDepartmentsID = MyDORVOTRO_Tools.GetValue("OA_DepartmentsID", "OA_Users", "OA_UsersID=" + OA_UsersID.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
                }
                else
                {
                    AnchestryDepartmentsID = MyDORVOTRO_Tools.GetValue("OA_DepartmentsID", "OA_Users", "OA_UsersID=" + OA_UsersID.ToString(), ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans);
                }
                RecordsOnAnchestryString = AnchestryDepartmentsID;
            }

            if (MyDORVOTRO_Tools.GetIntValue(AnchestryDepartmentsID) == 0)
            {
                return; // Top menu
            }

            // Get all Departments OA_DepartmentsID on anchestry
            if (ActiveDatabase.isDBCompactEdition)
            {
                MyDORVOTRO_Tools.GetAncestryIDs(ref RecordsOnAnchestryString, "OA_Departments", "OA_DepartmentsID", AnchestryDepartmentsID, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.CommandTimeout, false);
            }
            else
            {
                MyDORVOTRO_Tools.GetAncestryIDs(ref RecordsOnAnchestryString, "OA_Departments", "OA_DepartmentsID", AnchestryDepartmentsID, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, false);
            }

            if (RecordsOnAnchestryString == "")
            {
                return;
            }

            // Returns each disabled GUID together with the department that stored it, which
            // becomes the stamp.
            Commandstring = "SELECT GUID,OA_DepartmentsID FROM OA_MenuDesable WHERE OA_DepartmentsID in(" + RecordsOnAnchestryString + ")";

            
            // Read data for all mother departments
            if (ActiveDatabase.isDBCompactEdition)
            {
                // This read clears the rows of the first pass, so the loop below meets only the
                // ancestor rows.
                MyDORVOTRO_Tools.FillDataTableFromDatabase(Commandstring, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
            }
            else
            {
                MyDORVOTRO_Tools.FillDataTableFromDatabase(Commandstring, WorkingDataTable, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans);
            }

            if (WorkingDataTable.Rows.Count > 0)
            {
                for (int RowsIndex = 0; RowsIndex < WorkingDataTable.Rows.Count; RowsIndex++)
                {
                    RowIndex = MyDORVOTRO_Tools.FindInDataTable(TaskListDataTable, "GUID", WorkingDataTable.Rows[RowsIndex]["GUID"].ToString());
                    if (RowIndex != -1)
                    {
                        TaskListDataTable.Rows[RowIndex]["Enable"] = false;
                        // The stamp locks the row: CheckTaskDisablesForParentDepartment refuses
                        // it, and DBUpdateTaskPermission leaves it out of the save.
                        TaskListDataTable.Rows[RowIndex]["DisableMenuFromParentDepartmentsID"] = WorkingDataTable.Rows[RowsIndex]["OA_DepartmentsID"].ToString();
                        // The whole subtree below the item is disabled and stamped with the same
                        // department, so no descendant can be re-enabled for this target.
                        DisableSubMenus(TaskListDataTable.Rows[RowIndex]["OA_TaskMenuID"].ToString(), WorkingDataTable.Rows[RowsIndex]["OA_DepartmentsID"].ToString());
                    }
                }
                TaskListDataTable.AcceptChanges();
            }
        }

        /// <summary>
        /// Recursively disables and stamps every descendant of the given item, found with a Select
        /// on ParentID.
        /// </summary>
        private void DisableSubMenus(string OA_TaskMenuID, string pOA_DepartmentsID)
        {
            // The ID is given as a quoted value; DataTable.Select converts it to the ParentID
            // column's type for the comparison.
            System.Data.DataRow[] ChildRows = TaskListDataTable.Select("ParentID='" + OA_TaskMenuID + "'");
            for (int i = 0; i < ChildRows.Length; i++)
            {
                ChildRows[i]["Enable"] = false;
                ChildRows[i]["DisableMenuFromParentDepartmentsID"] = pOA_DepartmentsID;

                DisableSubMenus(ChildRows[i]["OA_TaskMenuID"].ToString(), pOA_DepartmentsID);
                // AcceptChanges runs after each child's subtree, so no pending edits remain when
                // the walk ends.
                TaskListDataTable.AcceptChanges();
            }
        }

        /// <summary>
        /// Same two passes as GetTasks, for macros. Stored exceptions in OA_MacroDesable are
        /// matched to the list by Name.
        /// </summary>
        private void GetMacro(int pOA_DepartmentsID, int pOA_UsersID, DataBase pActiveDataBase)
        {
            OA_DepartmentsID = pOA_DepartmentsID;
            OA_UsersID = pOA_UsersID;

            System.Data.DataTable WorkingDataTable = new System.Data.DataTable();

            string Commandstring = "SELECT Name FROM OA_MacroDesable WHERE ";
            
            // Filters for active department or user
            if (OA_DepartmentsID > 0)
            {
                Commandstring = Commandstring + " OA_DepartmentsID = " + OA_DepartmentsID;
            }
            else
            {
                Commandstring = Commandstring + " OA_UsersID = " + OA_UsersID;
            }

            // Read data for selected department or user
            if (ActiveDatabase.isDBCompactEdition)
            {
                MyDORVOTRO_Tools.FillDataTableFromDatabase(Commandstring, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
            }
            else
            {
                MyDORVOTRO_Tools.FillDataTableFromDatabase(Commandstring, WorkingDataTable, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans);
            }

            SetCheckBoxesForMacroPermissions();

            int RowIndex;

            if (WorkingDataTable.Rows.Count > 0)
            {
                for (int RowsIndex = 0; RowsIndex < WorkingDataTable.Rows.Count; RowsIndex++)
                {
                    // Own macro exceptions clear Enable without a stamp, leaving them editable.
                    RowIndex = MyDORVOTRO_Tools.FindInDataTable(MacroListDataTable, "Name", WorkingDataTable.Rows[RowsIndex]["Name"].ToString());
                    if (RowIndex != -1)
                    {
                        MacroListDataTable.Rows[RowIndex]["Enable"] = false;
                    }
                }
                MacroListDataTable.AcceptChanges();
            }

            // Read exceptions from mother departments
            string RecordsOnAnchestryString = "";
            string AnchestryDepartmentsID = OA_DepartmentsID.ToString();
            if (OA_UsersID > 0)
            {
                if (ActiveDatabase.isDBCompactEdition)
                {
                    AnchestryDepartmentsID = MyDORVOTRO_Tools.GetValue("OA_DepartmentsID", "OA_Users", "OA_UsersID=" + OA_UsersID.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
                }
                else
                {
                    AnchestryDepartmentsID = MyDORVOTRO_Tools.GetValue("OA_DepartmentsID", "OA_Users", "OA_UsersID=" + OA_UsersID.ToString(), ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans);
                }
                RecordsOnAnchestryString = AnchestryDepartmentsID;
            }

            if (MyDORVOTRO_Tools.GetIntValue(AnchestryDepartmentsID) == 0)
            {
                return; // Top menu
            }

            // Get all Departments OA_DepartmentsID on anchestry
            if (ActiveDatabase.isDBCompactEdition)
            {
                MyDORVOTRO_Tools.GetAncestryIDs(ref RecordsOnAnchestryString, "OA_Departments", "OA_DepartmentsID", AnchestryDepartmentsID, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.CommandTimeout, false);
            }
            else
            {
                MyDORVOTRO_Tools.GetAncestryIDs(ref RecordsOnAnchestryString, "OA_Departments", "OA_DepartmentsID", AnchestryDepartmentsID, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, false);
            }

            if (RecordsOnAnchestryString == "")
            {
                return;
            }

            // This read clears the rows of the first pass, so the loop below runs only over
            // the ancestor rows.
            Commandstring = "SELECT Name,OA_DepartmentsID FROM OA_MacroDesable WHERE OA_DepartmentsID in(" + RecordsOnAnchestryString + ")";

            
            // Read data for all mother departments
            if (ActiveDatabase.isDBCompactEdition)
            {
                MyDORVOTRO_Tools.FillDataTableFromDatabase(Commandstring, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
            }
            else
            {
                MyDORVOTRO_Tools.FillDataTableFromDatabase(Commandstring, WorkingDataTable, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans);
            }

            if (WorkingDataTable.Rows.Count > 0)
            {
                for (int RowsIndex = 0; RowsIndex < WorkingDataTable.Rows.Count; RowsIndex++)
                {
                    RowIndex = MyDORVOTRO_Tools.FindInDataTable(MacroListDataTable, "Name", WorkingDataTable.Rows[RowsIndex]["Name"].ToString());
                    if (RowIndex != -1)
                    {
                        // Inherited macro exceptions are stamped with the department and passed
                        // down the subtree by DisableSubMacro.
                        MacroListDataTable.Rows[RowIndex]["Enable"] = false;
                        MacroListDataTable.Rows[RowIndex]["DisableMenuFromParentDepartmentsID"] = WorkingDataTable.Rows[RowsIndex]["OA_DepartmentsID"].ToString();
                        DisableSubMacro(MacroListDataTable.Rows[RowIndex]["OA_MacrosID"].ToString(), WorkingDataTable.Rows[RowsIndex]["OA_DepartmentsID"].ToString());
                    }
                }
                TaskListDataTable.AcceptChanges();
            }
        }

        /// <summary>
        /// Recursive subtree walk for macros, matching children by ParentID against OA_MacrosID.
        /// </summary>
        private void DisableSubMacro(string OA_MacrosID, string pOA_DepartmentsID)
        {
            System.Data.DataRow[] ChildRows = MacroListDataTable.Select("ParentID='" + OA_MacrosID + "'");
            for (int i = 0; i < ChildRows.Length; i++)
            {
                ChildRows[i]["Enable"] = false;
                ChildRows[i]["DisableMenuFromParentDepartmentsID"] = pOA_DepartmentsID;

                DisableSubMacro(ChildRows[i]["OA_MacrosID"].ToString(), pOA_DepartmentsID);
                MacroListDataTable.AcceptChanges();
            }
        }

        #endregion

        #region "Update tasks"

        /// <summary>
        /// Clears IsExternalDBTransaction before saving, marking the transaction as not supplied by
        /// the caller.
        /// </summary>
        public bool UpdateTaskPermission()
        {
            IsExternalDBTransaction = false;
            return DBUpdateTaskPermission();
        }

        public bool UpdateTaskPermission(System.Data.SqlClient.SqlTransaction Trans)
        {
            // The caller's transaction is stored on the shared DataBase object, so it also stays
            // there for later calls. The flag marks it as supplied from outside.
            ActiveDatabase.oTrans = Trans;

            IsExternalDBTransaction = true;
            return DBUpdateTaskPermission();
        }

        /// <summary>
        /// Compact-edition counterpart, storing the transaction in oCeTrans.
        /// </summary>
        public bool UpdateTaskPermission(System.Data.SqlServerCe.SqlCeTransaction CeTrans)
        {
            ActiveDatabase.oCeTrans = CeTrans;

            IsExternalDBTransaction = true;
            return DBUpdateTaskPermission();
        }

        /// <summary>
        /// Deletes every OA_MenuDesable row of the current target inside a transaction. It skips
        /// the administrator and own-department checks, and the in-memory task list is not changed.
        /// </summary>
        public bool RestoreTaskPermissions()
        {
            bool OK = true;
            string SqlCommandstring = "";
            string OA_DepartmentsIDOrOA_UsersID_Value = "";
            string OA_DepartmentsIDOrOA_UsersID_Field = "";

            // Department when positive, otherwise user, matching the rule used when reading.
            if (OA_DepartmentsID > 0)
            {
                OA_DepartmentsIDOrOA_UsersID_Field = "OA_DepartmentsID";
                OA_DepartmentsIDOrOA_UsersID_Value = OA_DepartmentsID.ToString();
            }
            else
            {
                OA_DepartmentsIDOrOA_UsersID_Field = "OA_UsersID";
                OA_DepartmentsIDOrOA_UsersID_Value = OA_UsersID.ToString();
            }

            // The helper receives the flag by reference, along with both connection and
            // transaction pairs. The command below then runs on ActiveDatabase.oTrans or oCeTrans.
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            // Delete exceptions
            SqlCommandstring = "DELETE [OA_MenuDesable] WHERE " + OA_DepartmentsIDOrOA_UsersID_Field + " = " + OA_DepartmentsIDOrOA_UsersID_Value;
            if (ActiveDatabase.isDBCompactEdition)
            {
                OK = MyDORVOTRO_Tools.RunSQLCommand(SqlCommandstring, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.oCeTrans);
            }
            else
            {
                OK = MyDORVOTRO_Tools.RunSQLCommand(SqlCommandstring, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.oTrans);
            }

            // A failed delete rolls back and returns false; otherwise the transaction is committed
            // through the helper.
            if (!OK)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                return false;
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            return true;
        }

        /// <summary>
        /// Saves the task list by replacing the target's OA_MenuDesable rows: delete them all, then
        /// insert one row per item the target disabled itself.
        /// </summary>
        private bool DBUpdateTaskPermission()
        {
            string DisabledTasks = "";

            // Find all OA_TaskMenu that is disabled
            for (int TaskIndex = 0; TaskIndex < TaskListDataTable.Rows.Count; TaskIndex++)
            {
                // Enable is boolean, so ToString yields "False" for disabled rows. Stamped rows
                // are skipped because an ancestor department already stores them.
                if (TaskListDataTable.Rows[TaskIndex]["Enable"].ToString() == "False" && DBNull.Value.Equals(TaskListDataTable.Rows[TaskIndex]["DisableMenuFromParentDepartmentsID"]))
                {
                    // Builds an IN list. Example: disabled IDs 3, 7 and 12 give "3,7,12".
                    DisabledTasks = DisabledTasks + (DisabledTasks == "" ? "" : ",") + TaskListDataTable.Rows[TaskIndex]["OA_TaskMenuID"].ToString();
                }
            }

            // The administrator check runs before any transaction starts, so a refusal touches
            // nothing.
            if (!CheckPropertiesUpdate())
            {
                return false;
            }

            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            // Delete all exceptions
            bool OK = true;
            string SqlCommandstring = "";
            string OA_DepartmentsIDOrOA_UsersID_Value = "";
            string OA_DepartmentsIDOrOA_UsersID_Field = "";

            if (OA_DepartmentsID > 0)
            {
                OA_DepartmentsIDOrOA_UsersID_Field = "OA_DepartmentsID";
                OA_DepartmentsIDOrOA_UsersID_Value = OA_DepartmentsID.ToString();
            }
            else
            {
                OA_DepartmentsIDOrOA_UsersID_Field = "OA_UsersID";
                OA_DepartmentsIDOrOA_UsersID_Value = OA_UsersID.ToString();
            }

            if (OK)
            {
                // Deleting first makes the save a full replacement, so items enabled again lose
                // their stored row.
                SqlCommandstring = "DELETE [OA_MenuDesable] WHERE " + OA_DepartmentsIDOrOA_UsersID_Field + " = " + OA_DepartmentsIDOrOA_UsersID_Value;
                if (ActiveDatabase.isDBCompactEdition)
                {
                    OK = MyDORVOTRO_Tools.RunSQLCommand(SqlCommandstring, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.oCeTrans);
                }
                else
                {
                    OK = MyDORVOTRO_Tools.RunSQLCommand(SqlCommandstring, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.oTrans);
                }


                // Add only disable exceptions
                if (DisabledTasks != "")
                {
                    // The INSERT ... SELECT turns the collected OA_TaskMenuID values into the
                    // GUIDs stored in OA_MenuDesable, with the target ID written as a literal.
                    SqlCommandstring = "INSERT INTO [OA_MenuDesable] (" + OA_DepartmentsIDOrOA_UsersID_Field + ",[GUID]) " + "SELECT " + OA_DepartmentsIDOrOA_UsersID_Value + ",[GUID] FROM [OA_TaskMenu] WHERE [OA_TaskMenuID] IN (" + DisabledTasks + ")";
                    if (ActiveDatabase.isDBCompactEdition)
                    {
                        OK = MyDORVOTRO_Tools.RunSQLCommand(SqlCommandstring, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.oCeTrans);
                    }
                    else
                    {
                        OK = MyDORVOTRO_Tools.RunSQLCommand(SqlCommandstring, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.oTrans);
                    }
                }
            }
            // OK holds the result of the last command run, which is the insert when there was one.
            if (!OK)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                return false;
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            return true;
        }
        #endregion

        #region "Update macro"

        /// <summary>
        /// Macro save that marks the transaction as not supplied by the caller.
        /// </summary>
        public bool UpdateMacroPermission()
        {
            IsExternalDBTransaction = false;
            return DBUpdateMacroPermission();
        }

        public bool UpdateMacroPermission(System.Data.SqlClient.SqlTransaction Trans)
        {
            ActiveDatabase.oTrans = Trans;

            IsExternalDBTransaction = true;
            return DBUpdateMacroPermission();
        }

        public bool UpdateMacroPermission(System.Data.SqlServerCe.SqlCeTransaction CeTrans)
        {
            ActiveDatabase.oCeTrans = CeTrans;

            IsExternalDBTransaction = true;
            return DBUpdateMacroPermission();
        }

        /// <summary>
        /// Deletes the target's OA_MacroDesable rows in a transaction; the macro list in memory is
        /// left unchanged.
        /// </summary>
        public bool RestoreMacroPermissions()
        {
            bool OK = true;
            string SqlCommandstring = "";
            string OA_DepartmentsIDOrOA_UsersID_Value = "";
            string OA_DepartmentsIDOrOA_UsersID_Field = "";

            if (OA_DepartmentsID > 0)
            {
                OA_DepartmentsIDOrOA_UsersID_Field = "OA_DepartmentsID";
                OA_DepartmentsIDOrOA_UsersID_Value = OA_DepartmentsID.ToString();
            }
            else
            {
                OA_DepartmentsIDOrOA_UsersID_Field = "OA_UsersID";
                OA_DepartmentsIDOrOA_UsersID_Value = OA_UsersID.ToString();
            }

            if (OK)
            {
                // Delete exceptions
                SqlCommandstring = "DELETE [OA_MacroDesable] WHERE " + OA_DepartmentsIDOrOA_UsersID_Field + " = " + OA_DepartmentsIDOrOA_UsersID_Value;

                if (ActiveDatabase.isDBCompactEdition)
                {
                    OK = MyDORVOTRO_Tools.RunSQLCommand(SqlCommandstring, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.oCeTrans);
                }
                else
                {
                    OK = MyDORVOTRO_Tools.RunSQLCommand(SqlCommandstring, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.oTrans);
                }
            }

            if (!OK)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                return false;
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            return true;
        }

        /// <summary>
        /// Same replace-all save as for tasks, writing macro names into OA_MacroDesable.
        /// </summary>
        private bool DBUpdateMacroPermission()
        {
            string DisabledTasks = "";

            // Find all OA_Macros that is disabled
            for (int TaskIndex = 0; TaskIndex < MacroListDataTable.Rows.Count; TaskIndex++)
            {
                // Only macros the target disabled itself are collected; stamped ones belong to an
                // ancestor.
                if (MacroListDataTable.Rows[TaskIndex]["Enable"].ToString() == "False" && DBNull.Value.Equals(MacroListDataTable.Rows[TaskIndex]["DisableMenuFromParentDepartmentsID"]))
                {
                    DisabledTasks = DisabledTasks + (DisabledTasks == "" ? "" : ",") + MacroListDataTable.Rows[TaskIndex]["OA_MacrosID"].ToString();
                }
            }

            if (!CheckPropertiesUpdate())
            {
                return false;
            }

            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            // Delete all exceptions
            bool OK = true;
            string SqlCommandstring = "";
            string OA_DepartmentsIDOrOA_UsersID_Value = "";
            string OA_DepartmentsIDOrOA_UsersID_Field = "";

            if (OA_DepartmentsID > 0)
            {
                OA_DepartmentsIDOrOA_UsersID_Field = "OA_DepartmentsID";
                OA_DepartmentsIDOrOA_UsersID_Value = OA_DepartmentsID.ToString();
            }
            else
            {
                OA_DepartmentsIDOrOA_UsersID_Field = "OA_UsersID";
                OA_DepartmentsIDOrOA_UsersID_Value = OA_UsersID.ToString();
            }

            if (OK)
            {
                SqlCommandstring = "DELETE [OA_MacroDesable] WHERE " + OA_DepartmentsIDOrOA_UsersID_Field + " = " + OA_DepartmentsIDOrOA_UsersID_Value;
                if (ActiveDatabase.isDBCompactEdition)
                {
                    OK = MyDORVOTRO_Tools.RunSQLCommand(SqlCommandstring, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.oCeTrans);
                }
                else
                {
                    OK = MyDORVOTRO_Tools.RunSQLCommand(SqlCommandstring, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.oTrans);
                }

                if (DisabledTasks != "")
                {
                    // The collected OA_MacrosID values are turned into the Name values that
                    // GetMacro later matches on.
                    SqlCommandstring = "INSERT INTO [OA_MacroDesable] (" + OA_DepartmentsIDOrOA_UsersID_Field + ",[Name]) " + "SELECT " + OA_DepartmentsIDOrOA_UsersID_Value + ",[Name] FROM [OA_Macros] WHERE [OA_MacrosID] IN (" + DisabledTasks + ")";
                    if (ActiveDatabase.isDBCompactEdition)
                    {
                        OK = MyDORVOTRO_Tools.RunSQLCommand(SqlCommandstring, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.oCeTrans);
                    }
                    else
                    {
                        OK = MyDORVOTRO_Tools.RunSQLCommand(SqlCommandstring, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.oTrans);
                    }
                }
            }

            if (!OK)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                return false;
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            return true;
        }
        #endregion

        #region "Update views"


        /// <summary>
        /// View save that marks the transaction as not supplied by the caller.
        /// </summary>
        public bool UpdateViewPermission()
        {
            IsExternalDBTransaction = false;
            return DBUpdateViewPermission();
        }

        public bool UpdateViewPermission(System.Data.SqlClient.SqlTransaction Trans)
        {
            ActiveDatabase.oTrans = Trans;

            IsExternalDBTransaction = true;
            return DBUpdateViewPermission();
        }

        public bool UpdateViewPermission(System.Data.SqlServerCe.SqlCeTransaction CeTrans)
        {
            ActiveDatabase.oCeTrans = CeTrans;

            IsExternalDBTransaction = true;
            return DBUpdateViewPermission();
        }

        /// <summary>
        /// Deletes every OA_ViewPermissions row for the current target in one transaction. No
        /// checks run first, and the view list is unchanged.
        /// </summary>
        public bool RestoreViewPermissions()
        {
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            // Delete all exceptions
            bool OK = true;
            string SqlCommandstring = "";
            string OA_DepartmentsIDOrOA_UsersID_Value = "";
            string OA_DepartmentsIDOrOA_UsersID_Field = "";

            if (OA_DepartmentsID > 0)
            {
                OA_DepartmentsIDOrOA_UsersID_Field = "OA_DepartmentsID";
                OA_DepartmentsIDOrOA_UsersID_Value = OA_DepartmentsID.ToString();
            }
            else
            {
                OA_DepartmentsIDOrOA_UsersID_Field = "OA_UsersID";
                OA_DepartmentsIDOrOA_UsersID_Value = OA_UsersID.ToString();
            }

            if (OK)
            {
                SqlCommandstring = "DELETE [OA_ViewPermissions] WHERE " + OA_DepartmentsIDOrOA_UsersID_Field + " = " + OA_DepartmentsIDOrOA_UsersID_Value;
                if (ActiveDatabase.isDBCompactEdition)
                {
                    OK = MyDORVOTRO_Tools.RunSQLCommand(SqlCommandstring, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.oCeTrans);
                }
                else
                {
                    OK = MyDORVOTRO_Tools.RunSQLCommand(SqlCommandstring, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.oTrans);
                }
            }

            if (!OK)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                return false;
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            return true;
        }

        /// <summary>
        /// Saves the view list by deleting the target's OA_ViewPermissions rows and inserting one
        /// parameterised row per view with anything to store. The administrator and own-department
        /// checks come first, so a refusal leaves the database untouched.
        /// </summary>
        private bool DBUpdateViewPermission()
        {
            if (!CheckPropertiesUpdate())
            {
                return false;
            }

            if (!CheckSameDeparmtment())
            {
                return false;
            }

            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            // Delete all exceptions
            bool OK = true;
            string SqlCommandstring = "";
            string OA_DepartmentsIDOrOA_UsersID_Value = "";
            string OA_DepartmentsIDOrOA_UsersID_Field = "";

            if (OA_DepartmentsID > 0)
            {
                OA_DepartmentsIDOrOA_UsersID_Field = "OA_DepartmentsID";
                OA_DepartmentsIDOrOA_UsersID_Value = OA_DepartmentsID.ToString();
            }
            else
            {
                OA_DepartmentsIDOrOA_UsersID_Field = "OA_UsersID";
                OA_DepartmentsIDOrOA_UsersID_Value = OA_UsersID.ToString();
            }

            if (OK)
            {
                // Full replacement: all stored views of the target are deleted before the
                // qualifying ones are re-inserted.
                SqlCommandstring = "DELETE [OA_ViewPermissions] WHERE " + OA_DepartmentsIDOrOA_UsersID_Field + " = " + OA_DepartmentsIDOrOA_UsersID_Value;
                if (ActiveDatabase.isDBCompactEdition)
                {
                    OK = MyDORVOTRO_Tools.RunSQLCommand(SqlCommandstring, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.oCeTrans);
                }
                else
                {
                    OK = MyDORVOTRO_Tools.RunSQLCommand(SqlCommandstring, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.oTrans);
                }

                // Add modified OA_ViewPermissions
                SqlCommandstring = "INSERT INTO [OA_ViewPermissions] (" + OA_DepartmentsIDOrOA_UsersID_Field + ",[ViewName],[XML_WHERE],[DenyRead],[DenyInsert],[DenyUpdate],[DenyDelete],[XML_InsertCondition],[XML_UpdateCondition],[XML_DeleteCondition]) " + " VALUES (" + OA_DepartmentsIDOrOA_UsersID_Value + ",@ViewName,@Wherestring,@DenyRead,@DenyInsert,@DenyUpdate,@DenyDelete,@XML_InsertCondition,@XML_UpdateCondition,@XML_DeleteCondition)";

                // The INSERT text with its parameter names is built once; each qualifying view
                // gets a new command carrying its own values.
                for (int RowsIndex = 0; RowsIndex < ViewListDataTable.Rows.Count; RowsIndex++)
                {
                    // A view qualifies when it has its own filter or condition XML, or when any
                    // action is not allowed. A view denied only by an ancestor qualifies too, and
                    // the inherited action is then written with Deny false.
                    if (MyDORVOTRO_Tools.GetStringValue(ViewListDataTable.Rows[RowsIndex]["XML_WHERE"].ToString()) != "" ||
                        MyDORVOTRO_Tools.GetStringValue(ViewListDataTable.Rows[RowsIndex]["Insert condition XML_WHERE"].ToString()) != "" ||
                        MyDORVOTRO_Tools.GetStringValue(ViewListDataTable.Rows[RowsIndex]["Update condition XML_WHERE"].ToString()) != "" ||
                        MyDORVOTRO_Tools.GetStringValue(ViewListDataTable.Rows[RowsIndex]["Delete condition XML_WHERE"].ToString()) != "" ||
                        !MyDORVOTRO_Tools.GetBooleanValue(ViewListDataTable.Rows[RowsIndex]["Read"].ToString()) ||
                        !MyDORVOTRO_Tools.GetBooleanValue(ViewListDataTable.Rows[RowsIndex]["Insert"].ToString()) ||
                        !MyDORVOTRO_Tools.GetBooleanValue(ViewListDataTable.Rows[RowsIndex]["Update"].ToString()) ||
                        !MyDORVOTRO_Tools.GetBooleanValue(ViewListDataTable.Rows[RowsIndex]["Delete"].ToString())
                       )
                    {
                        if (ActiveDatabase.isDBCompactEdition)
                        {
                            // A new command is created per row and bound to the current
                            // transaction inside the try block.
                            System.Data.SqlServerCe.SqlCeCommand DBCeSQLCommand = new System.Data.SqlServerCe.SqlCeCommand(SqlCommandstring, ActiveDatabase.DBCeConnection);

                            DBCeSQLCommand.Parameters.Add("@ViewName", System.Data.SqlDbType.NText).Value = MyDORVOTRO_Tools.GetStringValue(ViewListDataTable.Rows[RowsIndex]["ViewName"].ToString());
                            DBCeSQLCommand.Parameters.Add("@Wherestring", System.Data.SqlDbType.NText).Value = MyDORVOTRO_Tools.GetStringValue(ViewListDataTable.Rows[RowsIndex]["XML_WHERE"].ToString());
                            // Deny is the inverse of the list's Allow flag. A deny inherited from
                            // a parent is not written for this target.
                            DBCeSQLCommand.Parameters.Add("@DenyRead", System.Data.SqlDbType.Bit).Value = DBNull.Value.Equals(ViewListDataTable.Rows[RowsIndex]["Parent read exists departmentsID"]) && !MyDORVOTRO_Tools.GetBooleanValue(ViewListDataTable.Rows[RowsIndex]["Read"].ToString());
                            DBCeSQLCommand.Parameters.Add("@DenyInsert", System.Data.SqlDbType.Bit).Value = DBNull.Value.Equals(ViewListDataTable.Rows[RowsIndex]["Parent insert exists departmentsID"]) && !MyDORVOTRO_Tools.GetBooleanValue(ViewListDataTable.Rows[RowsIndex]["Insert"].ToString());
                            DBCeSQLCommand.Parameters.Add("@DenyUpdate", System.Data.SqlDbType.Bit).Value = DBNull.Value.Equals(ViewListDataTable.Rows[RowsIndex]["Parent update exists departmentsID"]) && !MyDORVOTRO_Tools.GetBooleanValue(ViewListDataTable.Rows[RowsIndex]["Update"].ToString());
                            DBCeSQLCommand.Parameters.Add("@DenyDelete", System.Data.SqlDbType.Bit).Value = DBNull.Value.Equals(ViewListDataTable.Rows[RowsIndex]["Parent delete exists departmentsID"]) && !MyDORVOTRO_Tools.GetBooleanValue(ViewListDataTable.Rows[RowsIndex]["Delete"].ToString());
                            DBCeSQLCommand.Parameters.Add("@XML_InsertCondition", System.Data.SqlDbType.NText).Value = MyDORVOTRO_Tools.GetStringValue(ViewListDataTable.Rows[RowsIndex]["Insert condition XML_WHERE"].ToString());
                            DBCeSQLCommand.Parameters.Add("@XML_UpdateCondition", System.Data.SqlDbType.NText).Value = MyDORVOTRO_Tools.GetStringValue(ViewListDataTable.Rows[RowsIndex]["Update condition XML_WHERE"].ToString());
                            DBCeSQLCommand.Parameters.Add("@XML_DeleteCondition", System.Data.SqlDbType.NText).Value = MyDORVOTRO_Tools.GetStringValue(ViewListDataTable.Rows[RowsIndex]["Delete condition XML_WHERE"].ToString());
                            // A failed insert is recorded through ErrorAdd and clears OK, so the
                            // transaction is rolled back.
                            try
                            {
                                // Executing through a reader and closing it runs the insert on the
                                // compact edition.
                                DBCeSQLCommand.Transaction = ActiveDatabase.oCeTrans;
                                System.Data.SqlServerCe.SqlCeDataReader DBCeReader = DBCeSQLCommand.ExecuteReader();
                                DBCeReader.Close();
                            }
                            catch (System.Data.SqlServerCe.SqlCeException e)
                            {
                                OK = false;
                                ActiveDatabase.ErrorAdd(51078, "", e.Message, "", OA_BusinessObject.ErrorTypeENUM.ErrorType_Permission, "OA_BusinessObject", "Permissions", "CheckProperties", "DORVOTRO_Accounting", 0);
                            }
                        }
                        else
                        {
                            System.Data.SqlClient.SqlCommand DBSqlCommand = new System.Data.SqlClient.SqlCommand(SqlCommandstring, ActiveDatabase.DBConnection);

                            DBSqlCommand.Parameters.Add("@ViewName", System.Data.SqlDbType.NText).Value = MyDORVOTRO_Tools.GetStringValue(ViewListDataTable.Rows[RowsIndex]["ViewName"].ToString());
                            DBSqlCommand.Parameters.Add("@Wherestring", System.Data.SqlDbType.NText).Value = MyDORVOTRO_Tools.GetStringValue(ViewListDataTable.Rows[RowsIndex]["XML_WHERE"].ToString());
                            // Deny is written only for the target's own denial, so it is false
                            // whenever an ancestor column holds a department. Example: Read false
                            // with Parent read 5 gives DenyRead false; Read false with no parent
                            // gives true.
                            DBSqlCommand.Parameters.Add("@DenyRead", System.Data.SqlDbType.Bit).Value = DBNull.Value.Equals(ViewListDataTable.Rows[RowsIndex]["Parent read exists departmentsID"]) && !MyDORVOTRO_Tools.GetBooleanValue(ViewListDataTable.Rows[RowsIndex]["Read"].ToString());
                            DBSqlCommand.Parameters.Add("@DenyInsert", System.Data.SqlDbType.Bit).Value = DBNull.Value.Equals(ViewListDataTable.Rows[RowsIndex]["Parent insert exists departmentsID"]) && !MyDORVOTRO_Tools.GetBooleanValue(ViewListDataTable.Rows[RowsIndex]["Insert"].ToString());
                            DBSqlCommand.Parameters.Add("@DenyUpdate", System.Data.SqlDbType.Bit).Value = DBNull.Value.Equals(ViewListDataTable.Rows[RowsIndex]["Parent update exists departmentsID"]) && !MyDORVOTRO_Tools.GetBooleanValue(ViewListDataTable.Rows[RowsIndex]["Update"].ToString());
                            DBSqlCommand.Parameters.Add("@DenyDelete", System.Data.SqlDbType.Bit).Value = DBNull.Value.Equals(ViewListDataTable.Rows[RowsIndex]["Parent delete exists departmentsID"]) && !MyDORVOTRO_Tools.GetBooleanValue(ViewListDataTable.Rows[RowsIndex]["Delete"].ToString());
                            DBSqlCommand.Parameters.Add("@XML_InsertCondition", System.Data.SqlDbType.NText).Value = MyDORVOTRO_Tools.GetStringValue(ViewListDataTable.Rows[RowsIndex]["Insert condition XML_WHERE"].ToString());
                            DBSqlCommand.Parameters.Add("@XML_UpdateCondition", System.Data.SqlDbType.NText).Value = MyDORVOTRO_Tools.GetStringValue(ViewListDataTable.Rows[RowsIndex]["Update condition XML_WHERE"].ToString());
                            DBSqlCommand.Parameters.Add("@XML_DeleteCondition", System.Data.SqlDbType.NText).Value = MyDORVOTRO_Tools.GetStringValue(ViewListDataTable.Rows[RowsIndex]["Delete condition XML_WHERE"].ToString());
                            try
                            {
                                DBSqlCommand.Transaction = ActiveDatabase.oTrans;
                                // ExecuteScalar runs the insert, and its result is not used. An
                                // SqlException clears OK and is logged, and the loop continues
                                // with the next view.
                                DBSqlCommand.ExecuteScalar();
                            }
                            catch (System.Data.SqlClient.SqlException e)
                            {
                                OK = false;
                                ActiveDatabase.ErrorAdd(51078, "", e.Message, "", OA_BusinessObject.ErrorTypeENUM.ErrorType_Permission, "OA_BusinessObject", "Permissions", "CheckProperties", "DORVOTRO_Accounting", 0);
                            }
                        }
                    }
                }
            }

            if (!OK)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                return false;
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            return true;
        }
        #endregion

        #region "Update tables"
        /// <summary>
        /// Each of the four wrappers passes its column name: Read, Insert, Update or Delete, which
        /// the parent check maps to a Parent* column.
        /// </summary>
        public bool SetTabelReadPermission(int RowIndex)
        {
            return SetReadInserUpdateDeletePermission(RowIndex, "Read");
        }

        public bool SetTabelInsertPermission(int RowIndex)
        {
            return SetReadInserUpdateDeletePermission(RowIndex, "Insert");
        }

        public bool SetTabelUpdatePermission(int RowIndex)
        {
            return SetReadInserUpdateDeletePermission(RowIndex, "Update");
        }

        public bool SetTabelDeletePermission(int RowIndex)
        {
            return SetReadInserUpdateDeletePermission(RowIndex, "Delete");
        }

        /// <summary>
        /// Sets or clears the target's insert condition on one table row and saves the whole table
        /// list at once. The result is the save's result.
        /// </summary>
        public bool SetTabelInsertCondition(int RowIndex, string _FilterXML, bool FilterExists = true)
        {

            if (!CheckPropertiesUpdate())
            {
                return false;
            }

            if (!CheckSameDeparmtment())
            {
                return false;
            }

            // With FilterExists false the XML is stored as DBNull, which the save binds as NULL.
            TableListDataTable.Rows[RowIndex]["Insert condition"] = FilterExists;

            if (FilterExists)
            {
                TableListDataTable.Rows[RowIndex]["Insert condition XML_WHERE"] = _FilterXML;
            }
            else
            {
                TableListDataTable.Rows[RowIndex]["Insert condition XML_WHERE"] = DBNull.Value;
            }
            TableListDataTable.AcceptChanges();

            // The parameterless overload marks the transaction as not supplied by the caller.
            return UpdateTablePermission();
        }

        public bool SetTabelUpdateCondition(int RowIndex, string _FilterXML, bool FilterExists = true)
        {

            if (!CheckPropertiesUpdate())
            {
                return false;
            }

            if (!CheckSameDeparmtment())
            {
                return false;
            }

            TableListDataTable.Rows[RowIndex]["Update condition"] = FilterExists;

            if (FilterExists)
            {
                TableListDataTable.Rows[RowIndex]["Update condition XML_WHERE"] = _FilterXML;
            }
            else
            {
                TableListDataTable.Rows[RowIndex]["Update condition XML_WHERE"] = DBNull.Value;
            }

            TableListDataTable.AcceptChanges();

            return UpdateTablePermission();
        }

        public bool SetTabelDeleteCondition(int RowIndex, string _FilterXML, bool FilterExists = true)
        {

            if (!CheckPropertiesUpdate())
            {
                return false;
            }

            if (!CheckSameDeparmtment())
            {
                return false;
            }

            TableListDataTable.Rows[RowIndex]["Delete condition"] = FilterExists;

            if (FilterExists)
            {
                TableListDataTable.Rows[RowIndex]["Delete condition XML_WHERE"] = _FilterXML;
            }
            else
            {
                TableListDataTable.Rows[RowIndex]["Delete condition XML_WHERE"] = DBNull.Value;
            }
            TableListDataTable.AcceptChanges();

            return UpdateTablePermission();
        }

        /// <summary>
        /// Table save that marks the transaction as not supplied by the caller.
        /// </summary>
        public bool UpdateTablePermission()
        {
            IsExternalDBTransaction = false;
            return DBUpdateTablePermission();
        }

        public bool UpdateTablePermission(System.Data.SqlClient.SqlTransaction Trans)
        {
            ActiveDatabase.oTrans = Trans;

            IsExternalDBTransaction = true;
            return DBUpdateTablePermission();
        }

        public bool UpdateTablePermission(System.Data.SqlServerCe.SqlCeTransaction CeTrans)
        {
            ActiveDatabase.oCeTrans = CeTrans;

            IsExternalDBTransaction = true;
            return DBUpdateTablePermission();
        }

        /// <summary>
        /// Deletes every OA_TablePermissions row of the current target in one transaction. No
        /// checks run first, and the in-memory list is unchanged.
        /// </summary>
        public bool RestoreTablePermissions()
        {
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            // Delete all exceptions
            bool OK = true;
            string SqlCommandstring = "";
            string OA_DepartmentsIDOrOA_UsersID_Value = "";
            string OA_DepartmentsIDOrOA_UsersID_Field = "";

            if (OA_DepartmentsID > 0)
            {
                OA_DepartmentsIDOrOA_UsersID_Field = "OA_DepartmentsID";
                OA_DepartmentsIDOrOA_UsersID_Value = OA_DepartmentsID.ToString();
            }
            else
            {
                OA_DepartmentsIDOrOA_UsersID_Field = "OA_UsersID";
                OA_DepartmentsIDOrOA_UsersID_Value = OA_UsersID.ToString();
            }

            if (OK)
            {
                SqlCommandstring = "DELETE [OA_TablePermissions] WHERE " + OA_DepartmentsIDOrOA_UsersID_Field + " = " + OA_DepartmentsIDOrOA_UsersID_Value;
                if (ActiveDatabase.isDBCompactEdition)
                {
                    OK = MyDORVOTRO_Tools.RunSQLCommand(SqlCommandstring, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.oCeTrans);
                }
                else
                {
                    OK = MyDORVOTRO_Tools.RunSQLCommand(SqlCommandstring, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.oTrans);
                }
            }

            if (!OK)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                return false;
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            return true;
        }

        /// <summary>
        /// Saves the table list by replacing the target's OA_TablePermissions rows, after the same
        /// administrator and own-department checks.
        /// </summary>
        private bool DBUpdateTablePermission()
        {
            if (!CheckPropertiesUpdate())
            {
                return false;
            }

            if (!CheckSameDeparmtment())
            {
                return false;
            }

            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            // Delete all exceptions
            bool OK =true;
            string SqlCommandstring = "";
            string OA_DepartmentsIDOrOA_UsersID_Value = "";
            string OA_DepartmentsIDOrOA_UsersID_Field = "";

            if (OA_DepartmentsID > 0)
            {
                OA_DepartmentsIDOrOA_UsersID_Field = "OA_DepartmentsID";
                OA_DepartmentsIDOrOA_UsersID_Value = OA_DepartmentsID.ToString();
            }
            else
            {
                OA_DepartmentsIDOrOA_UsersID_Field = "OA_UsersID";
                OA_DepartmentsIDOrOA_UsersID_Value = OA_UsersID.ToString();
            }

            if (OK)
            {
                // Full replacement: the target's stored tables are deleted before the qualifying
                // ones are re-inserted.
                SqlCommandstring = "DELETE [OA_TablePermissions] WHERE " + OA_DepartmentsIDOrOA_UsersID_Field + " = " + OA_DepartmentsIDOrOA_UsersID_Value;
                if (ActiveDatabase.isDBCompactEdition)
                {
                    OK = MyDORVOTRO_Tools.RunSQLCommand(SqlCommandstring, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.oCeTrans);
                }
                else
                {
                    OK = MyDORVOTRO_Tools.RunSQLCommand(SqlCommandstring, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.oTrans);
                }

                // Add modified OA_TablePermission
                SqlCommandstring = "INSERT INTO [OA_TablePermissions] (" + OA_DepartmentsIDOrOA_UsersID_Field + ",[TableName],[DenyRead],[DenyInsert],[DenyUpdate],[DenyDelete],[XML_InsertCondition],[XML_UpdateCondition],[XML_DeleteCondition]) " + " VALUES (" + OA_DepartmentsIDOrOA_UsersID_Value + ",@TableName,@DenyRead,@DenyInsert,@DenyUpdate,@DenyDelete,@InsertCondition,@UpdateCondition,@DeleteCondition)";
                // A table qualifies when it has an own denial (action not allowed and no ancestor
                // department recorded) or any non-empty condition XML. Tables denied only by
                // ancestors and without conditions get no row.
                for (int RowsIndex = 0; RowsIndex < TableListDataTable.Rows.Count; RowsIndex++)
                {
                    // Has exceptions
                    if (!MyDORVOTRO_Tools.GetBooleanValue(TableListDataTable.Rows[RowsIndex]["Read"].ToString()) && DBNull.Value.Equals(TableListDataTable.Rows[RowsIndex]["Parent read exists departmentsID"]) ||
                        !MyDORVOTRO_Tools.GetBooleanValue(TableListDataTable.Rows[RowsIndex]["Insert"].ToString()) && DBNull.Value.Equals(TableListDataTable.Rows[RowsIndex]["Parent insert exists departmentsID"]) ||
                        !MyDORVOTRO_Tools.GetBooleanValue(TableListDataTable.Rows[RowsIndex]["Update"].ToString()) && DBNull.Value.Equals(TableListDataTable.Rows[RowsIndex]["Parent update exists departmentsID"]) ||
                        !MyDORVOTRO_Tools.GetBooleanValue(TableListDataTable.Rows[RowsIndex]["Delete"].ToString()) && DBNull.Value.Equals(TableListDataTable.Rows[RowsIndex]["Parent delete exists departmentsID"]) ||
                        (MyDORVOTRO_Tools.GetStringValue(TableListDataTable.Rows[RowsIndex]["Insert condition XML_WHERE"].ToString()) != "" ||
                        MyDORVOTRO_Tools.GetStringValue(TableListDataTable.Rows[RowsIndex]["Update condition XML_WHERE"].ToString()) != "" ||
                        MyDORVOTRO_Tools.GetStringValue(TableListDataTable.Rows[RowsIndex]["Delete condition XML_WHERE"].ToString()) != ""))
                    {
                        // Example: Read and Insert denied by the target, and Update denied through
                        // department 5, give DenyRead true, DenyInsert true, DenyUpdate false and
                        // DenyDelete false.
                        Boolean DenyRead = DBNull.Value.Equals(TableListDataTable.Rows[RowsIndex]["Parent read exists departmentsID"]) && !MyDORVOTRO_Tools.GetBooleanValue(TableListDataTable.Rows[RowsIndex]["Read"].ToString());
                        Boolean DenyInsert = DBNull.Value.Equals(TableListDataTable.Rows[RowsIndex]["Parent insert exists departmentsID"]) && !MyDORVOTRO_Tools.GetBooleanValue(TableListDataTable.Rows[RowsIndex]["Insert"].ToString());
                        Boolean DenyUpdate = DBNull.Value.Equals(TableListDataTable.Rows[RowsIndex]["Parent update exists departmentsID"]) && !MyDORVOTRO_Tools.GetBooleanValue(TableListDataTable.Rows[RowsIndex]["Update"].ToString());
                        Boolean DenyDelete = DBNull.Value.Equals(TableListDataTable.Rows[RowsIndex]["Parent delete exists departmentsID"]) && !MyDORVOTRO_Tools.GetBooleanValue(TableListDataTable.Rows[RowsIndex]["Delete"].ToString());

                        if (ActiveDatabase.isDBCompactEdition)
                        {
                            System.Data.SqlServerCe.SqlCeCommand DBCeSQLCommand = new System.Data.SqlServerCe.SqlCeCommand(SqlCommandstring, ActiveDatabase.DBCeConnection);

                            DBCeSQLCommand.Parameters.Add("@TableName", System.Data.SqlDbType.NText).Value = MyDORVOTRO_Tools.GetStringValue("" + TableListDataTable.Rows[RowsIndex]["TABLE_NAME"].ToString());
                            DBCeSQLCommand.Parameters.Add("@DenyRead", System.Data.SqlDbType.Bit).Value = DenyRead;
                            DBCeSQLCommand.Parameters.Add("@DenyInsert", System.Data.SqlDbType.Bit).Value = DenyInsert;
                            DBCeSQLCommand.Parameters.Add("@DenyUpdate", System.Data.SqlDbType.Bit).Value = DenyUpdate;
                            DBCeSQLCommand.Parameters.Add("@DenyDelete", System.Data.SqlDbType.Bit).Value = DenyDelete;
                            // Condition columns are bound as stored: DBNull becomes NULL, and a
                            // string is passed as text.
                            DBCeSQLCommand.Parameters.Add("@InsertCondition", System.Data.SqlDbType.NText).Value = TableListDataTable.Rows[RowsIndex]["Insert condition XML_WHERE"];
                            DBCeSQLCommand.Parameters.Add("@UpdateCondition", System.Data.SqlDbType.NText).Value = TableListDataTable.Rows[RowsIndex]["Update condition XML_WHERE"];
                            DBCeSQLCommand.Parameters.Add("@DeleteCondition", System.Data.SqlDbType.NText).Value = TableListDataTable.Rows[RowsIndex]["Delete condition XML_WHERE"];

                            try
                            {
                                DBCeSQLCommand.Transaction = ActiveDatabase.oCeTrans;
                                System.Data.SqlServerCe.SqlCeDataReader DBCeReader = DBCeSQLCommand.ExecuteReader();
                                DBCeReader.Close();
                            }
                            catch (System.Data.SqlServerCe.SqlCeException e)
                            {
                                OK = false;
                                ActiveDatabase.ErrorAdd(51078, "", e.Message, "", OA_BusinessObject.ErrorTypeENUM.ErrorType_Permission, "OA_BusinessObject", "Permissions", "CheckProperties", "DORVOTRO_Accounting", 0);
                            }
                        }
                        else
                        {
                            System.Data.SqlClient.SqlCommand DBSqlCommand = new System.Data.SqlClient.SqlCommand(SqlCommandstring, ActiveDatabase.DBConnection);

                            DBSqlCommand.Parameters.Add("@TableName", System.Data.SqlDbType.NText).Value = MyDORVOTRO_Tools.GetStringValue("" + TableListDataTable.Rows[RowsIndex]["TABLE_NAME"].ToString());
                            DBSqlCommand.Parameters.Add("@DenyRead", System.Data.SqlDbType.Bit).Value = DenyRead;
                            DBSqlCommand.Parameters.Add("@DenyInsert", System.Data.SqlDbType.Bit).Value = DenyInsert;
                            DBSqlCommand.Parameters.Add("@DenyUpdate", System.Data.SqlDbType.Bit).Value =  DenyUpdate;
                            DBSqlCommand.Parameters.Add("@DenyDelete", System.Data.SqlDbType.Bit).Value = DenyDelete;
                            DBSqlCommand.Parameters.Add("@InsertCondition", System.Data.SqlDbType.NText).Value = TableListDataTable.Rows[RowsIndex]["Insert condition XML_WHERE"];
                            DBSqlCommand.Parameters.Add("@UpdateCondition", System.Data.SqlDbType.NText).Value = TableListDataTable.Rows[RowsIndex]["Update condition XML_WHERE"];
                            DBSqlCommand.Parameters.Add("@DeleteCondition", System.Data.SqlDbType.NText).Value = TableListDataTable.Rows[RowsIndex]["Delete condition XML_WHERE"];

                            try
                            {
                                DBSqlCommand.Transaction = ActiveDatabase.oTrans;
                                DBSqlCommand.ExecuteScalar();
                            }
                            catch (System.Data.SqlClient.SqlException e)
                            {
                                OK = false;
                                ActiveDatabase.ErrorAdd(51078, "", e.Message, "", OA_BusinessObject.ErrorTypeENUM.ErrorType_Permission, "OA_BusinessObject", "Permissions", "CheckProperties", "DORVOTRO_Accounting", 0);
                            }
                        }
                    }
                }
            }

            if (!OK)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                return false;
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            return true;
        }

        /// <summary>
        /// Toggles one action on one table row for the target and saves the whole list. Refusals by
        /// the administrator, own-department or ancestor checks return false before anything
        /// changes.
        /// </summary>
        private bool SetReadInserUpdateDeletePermission(int RowIndex, string FieldName)
        {
            if (!CheckPropertiesUpdate())
            {
                return false;
            }

            if (!CheckSameDeparmtment())
            {
                return false;
            }

            if (!CheckReadInserUpdateDeleteForParentDpartment(RowIndex, FieldName))
            {
                return false;
            }


            // An allowed action is turned off; a denied one is turned on.
            if (MyDORVOTRO_Tools.GetBooleanValue(TableListDataTable.Rows[RowIndex][FieldName].ToString()))
            {
                // Denying Read also denies Insert, Update and Delete. Allowing Read again restores
                // only Read, so the other three stay denied until each is toggled.
                if (FieldName == "Read")
                {
                    TableListDataTable.Rows[RowIndex]["Insert"] = false;
                    TableListDataTable.Rows[RowIndex]["Update"] = false;
                    TableListDataTable.Rows[RowIndex]["Delete"] = false;   
                }
                TableListDataTable.Rows[RowIndex][FieldName] = false;
            }
            else
            {
                TableListDataTable.Rows[RowIndex][FieldName] = true;
            }

            // The save result is not passed on; true reports only that the toggle was applied in
            // memory.
            UpdateTablePermission();

            return true;
        }

        /// <summary>
        /// Refuses the toggle when an ancestor department recorded a denial for this action, naming
        /// that department in an information entry.
        /// </summary>
        private bool CheckReadInserUpdateDeleteForParentDpartment(int RowIndex, string FieldName)
        {
            // Check parent value
            string ParentFieldName = "";
            // Only the four action names map to a Parent* column. Any other name leaves
            // ParentFieldName empty, and reading a column named "" throws.
            switch (FieldName)
            {
                case "Read":
                    ParentFieldName = "Parent read exists departmentsID";
                    break;

                case "Insert":
                    ParentFieldName = "Parent insert exists departmentsID";
                    break;

                case "Update":
                    ParentFieldName = "Parent update exists departmentsID";
                    break;

                case "Delete":
                    ParentFieldName = "Parent delete exists departmentsID";
                    break;
            }
            if (MyDORVOTRO_Tools.GetIntValue(TableListDataTable.Rows[RowIndex][ParentFieldName].ToString()) > 0)
            {
                string PermissionsOA_DepartmentsID = "";
                PermissionsOA_DepartmentsID = MyDORVOTRO_Tools.GetValue("Name", "OA_Departments", "OA_DepartmentsID=" + TableListDataTable.Rows[RowIndex][ParentFieldName].ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                // Logged as information number 51079, with the department's name looked up for the
                // message.
                ActiveDatabase.ErrorAdd(51079,
                                        "",
                                        "<T>First mark this action for mentioned department.</T>" + "\n" + "<T>Department</T>: " + PermissionsOA_DepartmentsID,		
                                        "",
                                        OA_BusinessObject.ErrorTypeENUM.ErrorType_Information,
                                        "OA_BusinessObject",
                                        "Permissions",
                                        "dataTreeGridView2_BeforeUpdate",
                                        "DORVOTRO_Administrate",
                                        0);
                return false;
            }
            return true;
        }
        #endregion


        /// <summary>
        /// Check if Record should be updated, selected department or user must not be administrator.
        /// </summary>
        /// <returns>Returns true if can continue;</returns>
        private bool CheckPropertiesUpdate()
        {
            // Check if database user is administrator
            if (IsUserAdministrator())
            {
                // The only test here is IsUserAdministrator, which has already added the refusal
                // message.
                return false;
            }
             
            return true;
        }

        /// <summary>
        /// Chech if selected department is the same as user department.
        /// </summary>
        /// <returns>Returns true if is different then user department.</returns>
        public bool CheckSameDeparmtment()
        {
            // Resolves the target to a department (the department itself, or the user's department
            // read from OA_Users) and compares it with ActiveDatabase.OA_DepartmentsID. Example: a
            // caller in department 4 editing a user of department 4 is refused with 51080.
            int PermissionOA_DepartmentsID = OA_DepartmentsID;
            if (OA_UsersID > 0)
            {
                if (ActiveDatabase.isDBCompactEdition)
                {
                    PermissionOA_DepartmentsID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_DepartmentsID", "OA_Users", "OA_UsersID=" + OA_UsersID, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans));
                }
                else
                {
                    PermissionOA_DepartmentsID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_DepartmentsID", "OA_Users", "OA_UsersID=" + OA_UsersID, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans));
                }
            }
            if (PermissionOA_DepartmentsID == ActiveDatabase.OA_DepartmentsID)
            {
                ActiveDatabase.ErrorAdd(51080, "", "Cannot set permission limitation for your department.", "", OA_BusinessObject.ErrorTypeENUM.ErrorType_Permission, "OA_BusinessObject", "Permissions", "CheckProperties", "DORVOTRO_Administrate", 0);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Check if selected department or user are administrator or is member of administrator department.
        /// </summary>
        /// <returns>True if administrator</returns>
        public bool IsUserAdministrator()
        {
            // Reads the ParentID of the target department, or of the user's department through a
            // subquery. A ParentID that reads as 0 marks a top-level department, which is treated
            // as the administrators' department. The method then logs 51080 and returns true, and
            // each such call adds another entry.
            string ParenID = "";

            string Filter = "OA_DepartmentsID=" + OA_DepartmentsID;
            if (OA_DepartmentsID > 0)
            {
                if (ActiveDatabase.isDBCompactEdition)
                {
                    ParenID = MyDORVOTRO_Tools.GetValue("ParentID", "OA_Departments", Filter, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
                }
                else
                {
                    ParenID = MyDORVOTRO_Tools.GetValue("ParentID", "OA_Departments", Filter, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans);
                }
            }
            else
            {
                // For a user target, the department is found inside the query with IN (SELECT ...
                // FROM OA_Users), so a single GetValue call is enough.
                Filter = "OA_DepartmentsID IN (SELECT [OA_DepartmentsID] FROM [OA_Users] WHERE [OA_UsersID]=" + OA_UsersID.ToString() + ")";
                if (ActiveDatabase.isDBCompactEdition)
                {
                    ParenID = MyDORVOTRO_Tools.GetValue("ParentID", "OA_Departments", Filter, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
                }
                else
                {
                    ParenID = MyDORVOTRO_Tools.GetValue("ParentID", "OA_Departments", Filter, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans);
                }
            }
            // Example: a department whose ParentID is 0 counts as the administrators' department;
            // one whose ParentID is 3 does not.
            if (MyDORVOTRO_Tools.GetIntValue(ParenID) == 0)
            {
                ActiveDatabase.ErrorAdd(51080, "", "Cannot set permission limitation for administrator or administrators department.", "", OA_BusinessObject.ErrorTypeENUM.ErrorType_Permission, "OA_BusinessObject", "Permissions", "CheckProperties", "DORVOTRO_Administrate", 0);
                return true;
            }
            return false;
        }
    }
}
